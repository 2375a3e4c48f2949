/*
 * Keeps one process-wide registry of broker types and creates broker instances from it by
 * reflection. Futures and stock brokers sit in separate tables keyed by display name, and every
 * registered type also goes into a third table keyed by its short class name. Registration checks
 * the type and picks a display name, either a DescriptionAttribute's text or the class name, then
 * fills both tables. CreateBrokerInstance and GetBrokerNameByTypeName look a broker up by class
 * name. The name lookup then maps the type back to its display name through the futures and stock
 * tables.
 */
using ExtLib.TypeExt;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Core.BaseBroker
{
    /// <summary>
    /// Broker 類別管理器
    /// </summary>
    public class BrokerManager
    {
        /// <summary>
        /// The instance is built during type initialization. The constructor is private, so Manager
        /// is the only way to reach the registry.
        /// </summary>
        static private BrokerManager _BROKER_MANAGER = new BrokerManager();
        static Type _BASE_TYPE = typeof(BaseBroker);

        private BrokerManager()
        {
        }

        /// <summary>
        /// Broker 類別管理器管理器實體
        /// </summary>
        static public BrokerManager Manager { get { return _BROKER_MANAGER; } }

        /// <summary>
        /// The futures and stock tables map display name to type. Registering a name again replaces
        /// its type, because the register methods assign through the indexer.
        /// </summary>
        private Dictionary<string, Type> _futrueBrokerTypes = new Dictionary<string, Type>();
        private Dictionary<string, Type> _stockBrokerTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Maps Type.Name to type. The first type registered under a short class name stays; a
        /// later type with the same short name from another namespace is not added here.
        /// </summary>
        private Dictionary<string, Type> _brokerTypes = new Dictionary<string, Type>();
        /// <summary>
        /// 取得所有已註冊的期貨下單系統
        /// </summary>
        public BrokerTypeInfo[] FutureTypeInfos
        {
            get
            {
                // Builds a new array on each read, so callers get a snapshot and changing it does
                // not touch the registry.
                return
                    _futrueBrokerTypes
                    .Select(o => new BrokerTypeInfo(o.Key, o.Value))
                    .ToArray();
            }
        }

        /// <summary>
        /// 取得所有已註冊的股票下單系統
        /// </summary>
        public BrokerTypeInfo[] StockTypeInfos
        {
            get
            {
                return
                    _stockBrokerTypes
                    .Select(o => new BrokerTypeInfo(o.Key, o.Value))
                    .ToArray();
            }
        }

        /// <summary>
        /// 註冊期貨下單系統（透過 Broker 類別名稱作為下單系統名稱）
        /// </summary>
        /// <param name="brokerType"> Broker 類別定義 </param>
        public void RegisterFutureBroker(Type brokerType)
        {
            // The display name is the DescriptionAttribute text when the attribute is found,
            // otherwise the bare class name.
            var attr = brokerType.GetAttribute<DescriptionAttribute>(false);
            string name = (attr == null) ? brokerType.Name : attr.Description;
            RegisterFutureBroker(name, brokerType);
        }

        /// <summary>
        /// 註冊期貨下單系統
        /// </summary>
        /// <param name="name"> 下單系統名稱 </param>
        /// <param name="brokerType"> Broker 類別定義 </param>
        public void RegisterFutureBroker(string name, Type brokerType)
        {

            // The type must derive from BaseBroker and be concrete. IsSubclassOf returns false for
            // BaseBroker itself, so the base class cannot be registered.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name 不可為空值");
            if (!brokerType.IsSubclassOf(_BASE_TYPE))
                throw new ArgumentException(string.Format("{0} 必須繼承自: {1}", brokerType, _BASE_TYPE.FullName));
            if (brokerType.IsAbstract)
                throw new ArgumentException(string.Format("{0} 不可為抽象類別", brokerType));

            _futrueBrokerTypes[name] = brokerType;

            // A type registered under several display names, or as both futures and stock, is
            // added to the class-name table only once.
            if (!_brokerTypes.ContainsKey(brokerType.Name))
                _brokerTypes.Add(brokerType.Name, brokerType);
        }

        /// <summary>
        /// 註冊股票下單系統（透過 Broker 類別名稱作為下單系統名稱）
        /// </summary>
        /// <param name="brokerType"> Broker 類別定義 </param>
        public void RegisterStockBroker(Type brokerType)
        {
            var attr = brokerType.GetAttribute<DescriptionAttribute>(false);
            string name = (attr == null) ? brokerType.Name : attr.Description;
            RegisterStockBroker(name, brokerType);
        }

        /// <summary>
        /// 註冊股票下單系統
        /// </summary>
        /// <param name="name"> 下單系統名稱 </param>
        /// <param name="brokerType"> Broker 類別定義 </param>
        public void RegisterStockBroker(string name, Type brokerType)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name 不可為空值");
            if (brokerType == null)
                throw new ArgumentException("brokerType 不可為空值");
            if (!brokerType.IsSubclassOf(_BASE_TYPE))
                throw new ArgumentException(string.Format("{0} 必須繼承自: {1}", brokerType, _BASE_TYPE.FullName));
            if (brokerType.IsAbstract)
                throw new ArgumentException(string.Format("{0} 不可為抽象類別", brokerType));

            _stockBrokerTypes[name] = brokerType;

            if (!_brokerTypes.ContainsKey(brokerType.Name))
                _brokerTypes.Add(brokerType.Name, brokerType);
        }

        /// <summary>
        /// 取得 Broker 類別實體
        /// </summary>
        /// <param name="brokerType"> 期貨實際下單系統類別 </param>
        /// <returns></returns>
        public BaseBroker CreateBrokerInstance(Type brokerType)
        {
            // A null type becomes a null name, and Dictionary.TryGetValue throws
            // ArgumentNullException on a null key.
            var typeName = brokerType != null ? brokerType.Name : null;
            return CreateBrokerInstance(typeName);
        }

        /// <summary>
        /// 取得 Broker 類別實體
        /// </summary>
        /// <param name="brokerType"> 期貨實際下單系統類別 </param>
        /// <returns></returns>
        public BaseBroker CreateBrokerInstance(string brokerType)
        {
            Type broker;
            // Lookup is by short class name, not display name. Activator.CreateInstance(Type)
            // needs a public parameterless constructor on the broker type.
            if (!_brokerTypes.TryGetValue(brokerType, out broker))
                throw new ArgumentException(string.Format("{0} 不存在或未註冊", brokerType));
            return (BaseBroker)Activator.CreateInstance(broker);
        }

        /// <summary>
        /// 取得 Broker 名稱
        /// </summary>
        /// <param name="brokerType">class 類別名稱</param>
        /// <returns></returns>
        public string GetBrokerNameByTypeName(string brokerType)
        {
            Type broker;
            // Same class-name lookup as CreateBrokerInstance; an unknown name throws
            // ArgumentException before the display-name search runs.
            if (!_brokerTypes.TryGetValue(brokerType, out broker))
                throw new ArgumentException(string.Format("{0} 不存在或未註冊", brokerType));

            // The display name the type was registered under, as FutureTypeInfos and
            // StockTypeInfos list it.
            return _futrueBrokerTypes.Concat(_stockBrokerTypes).First(o => o.Value == broker).Key;
        }

        /// <summary>
        /// Loads the assembly at path and walks its types in order. Each concrete BaseBroker
        /// subclass is constructed with args, and the first instance that is a T is returned.
        /// Instances that are not a T are created and dropped; if none match, default(T) is
        /// returned.
        /// </summary>
        static T CreateInstance<T>(string path, params object[] args)
        {
            Assembly asm = Assembly.LoadFrom(path);
            if (asm != null)
            {
                Type brokerBaseType = typeof(BaseBroker);
                var brokers = asm.GetTypes();
                foreach (Type type in brokers)
                {
                    if (type.IsSubclassOf(brokerBaseType) && !type.IsAbstract)
                    {
                        object result = Activator.CreateInstance(type, args);
                        if (result is T)
                            return (T)result;
                    }
                }
            }
            return default(T);
        }
    }
}
