/*
 * Holds two static helpers: one turns a date into a yyyymmdd integer, and one loads an assembly by
 * file path or by name and can create an object from it. The loader never throws. It returns the
 * assembly, the new object, or an error message string, so callers must check the type of the
 * result.
 */
using System;
using Core.BaseBroker;
using System.Reflection;
using System.IO;

namespace Core.BaseBroker
{
    public class Tools
    {
        public static int GetDateYYYYMMDD(DateTime dt)
        {
            // Example: month 3 and day 5 give 305, which is added to the year times 10000, so the
            // result ends in 0305.
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }
        /// <summary>建立物件</summary>
        /// <param name="className">物件名稱</param>
        /// <param name="dllFile">模組名稱</param>
        public static object CreateAssemblyObject(string dllFile, string className="")
        {
            Assembly asmb;
            try
            {
                // A ".dll" extension (any case) is treated as a file path and loaded with
                // LoadFrom; anything else is treated as an assembly name.
                if (System.IO.Path.GetExtension(dllFile).ToLower() == ".dll")
                    asmb = System.Reflection.Assembly.LoadFrom(dllFile);
                else
                    asmb = System.Reflection.Assembly.Load(new AssemblyName(dllFile));
            }
            catch (Exception ex)
            {
                return "Load assembly fail: " + dllFile + "\n" + ex.Message;
            }
            if (asmb == null)
                return "Load assembly fail: " + dllFile;
            // With no class name, the loaded Assembly itself is returned.
            if (className == "") return asmb;
            try
            {
                // CreateInstance returns null when the type is not found, which falls through to
                // the "Cannot create object" message.
                object ret = asmb.CreateInstance( className );
                if (ret != null) return ret;
            }
            catch (Exception ex)
            {
                // Constructor exceptions arrive wrapped in a TargetInvocationException, so the
                // inner exception carries the real message.
                if (ex.InnerException != null)
                    ex = ex.InnerException;
                return "asmb->CreateInstance fail: " + className + "\r\nMsg=" + ex.Message + "\r\n" + ex.StackTrace;
            }
            return "Cannot create object: " + className;
        }
    }
}
