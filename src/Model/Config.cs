using System;
using System.IO;

namespace FS20MST2.Model
{
	/// <summary>
	/// The settings that MainWindow stores in the config file through the XmlSerializer.
	/// </summary>
	public class Config
	{
		/// <summary>
		/// The folder of the config file, "FS20MST2" under the user's application data.
		/// </summary>
		public static readonly string ConfigFilePath =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FS20MST2");

		/// <summary>
		/// The full path of the config file.
		/// </summary>
		public static readonly string ConfigFileName = Path.Combine(ConfigFilePath, "Config.xml");

		/// <summary>
		/// Gets or sets the house code that new actions start with.
		/// </summary>
		public string DefaultHouseCode { get; set; }

		/// <summary>
		/// Gets or sets the folder the open and save dialogs start in.
		/// </summary>
		public string DefaultSavePath { get; set; }

		/// <summary>
		/// Gets or sets the list file that is reopened on the next start.
		/// </summary>
		public string LastConfigFile { get; set; }
	}
}
