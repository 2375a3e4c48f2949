// Stand-in for the maker's IniTool library, which no package registry serves: reads an ini
// file's sections through Microsoft.Extensions.Configuration.Ini.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace IniTool
{
    public class IniSection
    {
        private readonly IConfigurationSection _section;

        internal IniSection(IConfigurationSection section)
        {
            _section = section;
        }

        public string Name { get { return _section.Key; } }

        /// <summary>The key's value, or null when the section has no such key.</summary>
        public string GetValue(string key)
        {
            return _section[key];
        }
    }

    public class IniReader
    {
        public IEnumerable<IniSection> Content { get; private set; } = new IniSection[0];

        public void Load(string path)
        {
            var config = new ConfigurationBuilder().AddIniFile(path).Build();
            Content = config.GetChildren().Select(s => new IniSection(s)).ToArray();
        }
    }
}
