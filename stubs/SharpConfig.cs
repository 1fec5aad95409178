/*
 * Stand-in for the SharpConfig library, which no registry serves: only the members that
 * PSTVController calls. The ini file is parsed by the served ini-parser-netstandard. A missing
 * file, section or key throws.
 */
using System.Collections.Generic;
using IniParser;
using IniParser.Model;

namespace SharpConfig
{
	public class Configuration
	{
		readonly IniData		data;

		Configuration (IniData data) {
			this.data	= data;
		}

		public static Configuration Load (string path) {
			return new Configuration (new FileIniDataParser ().ReadFile (path));
		}

		public Section this [string name] {
			get {
				if (!data.Sections.ContainsSection (name))
					throw new KeyNotFoundException ("Section [" + name + "] is missing.");
				return new Section (name, data [name]);
			}
		}
	}

	public class Section
	{
		readonly string				name;
		readonly KeyDataCollection	keys;

		internal Section (string name, KeyDataCollection keys) {
			this.name	= name;
			this.keys	= keys;
		}

		public Setting this [string key] {
			get {
				if (!keys.ContainsKey (key))
					throw new KeyNotFoundException ("Key " + key + " is missing in section [" + name + "].");
				return new Setting (keys [key]);
			}
		}
	}

	public class Setting
	{
		public string			Value				{ get; private set; }

		internal Setting (string value) {
			Value		= value;
		}
	}
}
