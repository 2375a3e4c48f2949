/*
 * Declares the brokerage identifiers as an enum whose members take the values zero through six in
 * the order listed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace libOrderVerifyApi
{
    public enum EnBrokerage
    {
        EB_FENVIVIA,
        EB_CONCORD,
        EB_OBBERA,
        EB_CAPITAL,
        EB_TALLALIO,
        EB_PRESIDENT,
        EB_EVTAVIK
    }
}
