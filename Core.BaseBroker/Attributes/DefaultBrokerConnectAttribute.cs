/*
 * Describes broker connection settings, either one set per attribute written on a class or a whole
 * list read from an ini file beside the running program. Both attributes fill BrokerParam objects.
 * BrokerParam setters are internal, so only this assembly can change them after they are built.
 * The file attribute reads its file inside its constructor, so the read happens whenever the
 * attribute instance is created, for example when it is fetched through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IniTool;

namespace Core.BaseBroker.Attributes
{
    public class BrokerParam
    {
        internal BrokerParam() { }

        public bool Debug { get; internal set; }
        public string Name { get; internal set; } = "";
        public string Domain { get; internal set; } = "";
        public string Param1 { get; internal set; } = "";
        public string Param2 { get; internal set; } = "";
        /// <summary>
        /// Defaults to true, and the inline attribute never changes it, so every parameter set
        /// declared on a class is read-only. Only an ini section can turn this off.
        /// </summary>
        public bool ReadOnly { get; internal set; } = true;

        public override string ToString( )
        {
            return string.Format( "[{0}]: (Domain={1}, Param1={2}, Param2={3})", Name, Domain, Param1, Param2 );
        }
    }
    [AttributeUsage( AttributeTargets.Class, AllowMultiple = true, Inherited = false )]
    public class DefaultBrokerConnectAttribute : Attribute
    {
        public BrokerParam Param { get { return _param; } }
        BrokerParam _param = new BrokerParam();
        public DefaultBrokerConnectAttribute( string name, string domain, string param1 = null, string param2 = null )
        {
            _param.Name = name;
            _param.Domain = domain;
            // Missing optional arguments become empty strings, so ToString and consumers never see
            // null in Param1 or Param2.
            _param.Param1 = param1 ?? "";
            _param.Param2 = param2 ?? "";
        }

        public override string ToString()
        {
            return _param.ToString( );
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DefaultBrokerConnectFileAttribute : Attribute
    {
        public string IniName { get; private set; } = "";
        List<BrokerParam> _params = new List<BrokerParam>();
        /// <summary>
        /// ToArray returns a new array on each call, so callers can't add to or remove from the
        /// internal list.
        /// </summary>
        public BrokerParam[] Params { get { return _params.ToArray( ); } }
        public bool FileExists { get; private set; }
        public DefaultBrokerConnectFileAttribute( string iniName )
        {
            // Example: "Brokers" becomes "Brokers.ini", and that name is appended to the
            // application base directory.
            iniName += ".ini";
            IniName = AppDomain.CurrentDomain.BaseDirectory + iniName;
            FileExists = File.Exists( IniName );
            // When the file is missing, FileExists stays false and Params stays empty.
            if (FileExists) ReadFile();
        }

        private void ReadFile()
        {
            IniReader reader = new IniReader();
            reader.Load(IniName);
            foreach (var s in reader.Content)
            {
                var param = new BrokerParam();
                param.Name = s.Name;
                // The domain is taken from the section's "Host" key.
                param.Domain = s.GetValue("Host") ?? "";
                param.Param1 = s.GetValue("Param1") ?? "";
                param.Param2 = s.GetValue("Param2") ?? "";
                // A missing or unparsable ReadOnly value (for example "yes") falls back to true. A
                // missing or unparsable Debug value on the next line falls back to false.
                param.ReadOnly = bool.TryParse( s.GetValue("ReadOnly")??"", out bool bResult) ? bResult : true;
                param.Debug = bool.TryParse( s.GetValue("Debug") ?? "", out bResult) ? bResult : false;
                _params.Add(param);
            }
        }
    }
}
