/*
 * Keeps process-wide settings in one lazily created instance, reached only through GetInstance;
 * ApplicationRegPath starts empty until a caller sets it.
 */
namespace Core
{
    /// <summary>
    /// 全局数据
    /// </summary>
    public class GlobalData
    {
        private static GlobalData _entity = null;
        /// <summary>
        /// 应用程序的注册路径
        /// </summary>
        public string ApplicationRegPath { set; get; } = string.Empty;

        private GlobalData()
        {

        }

        public static GlobalData GetInstance()
        {
            if (_entity == null)
            {
                lock (_globalDataLocker)
                {
                    // Re-checked under the lock so two threads that both saw null before locking
                    // do not each create an instance.
                    if (_entity == null)
                    {
                        _entity = new GlobalData();
                        
                    }
                }
            }
            return _entity;
        }

        /// <summary>
        /// Static initializers run before GetInstance first executes, so the lock object is never
        /// null.
        /// </summary>
        static object _globalDataLocker = new object();


    }
}
