using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using EVRONO.Windows;
using Xunit;

namespace EVRONO.Tests
{
	/// <summary>
	/// The program's string table as EVRONO embeds it, against the keys its designer class reads (the designer's
	/// ResourceManager can't run under Mono, which lacks the WPF assembly of EVRONO's ThemeInfo attribute).
	/// </summary>
	public class ResourceTests
	{
		[Fact]
		public void EveryStringIsPresentAndHelpTopicsLoadAsHelpDocuments()
		{
			string[] keys = typeof(Resource).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
				.Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToArray();
			Assert.Equal(362, keys.Length);
			Hashtable table = new Hashtable();
			using (ResourceReader reader = new ResourceReader(typeof(Resource).Assembly.GetManifestResourceStream("EVRONO.Windows.Resource.resources")))
			{
				foreach (DictionaryEntry entry in reader)
				{
					table[entry.Key] = entry.Value;
				}
			}

			Assert.Empty(keys.Where(k => !(table[k] is string)));

			// The six topics ResourceHelpTopicManager serves, checked the way HelpModel reads them.
			foreach (string topic in new[] { "help_tuningsettings", "help_registertypes", "help_countmodes", "help_canio", "help_backuprestore", "help_bluetooth" })
			{
				XElement document = XDocument.Parse((string)table[topic]).Element("helpdocument");
				XElement header = document.Element("header");
				Assert.NotEmpty(header.Element("keywords").Value);
				Assert.NotEmpty(header.Element("category").Value);
				Assert.NotEmpty(header.Element("title").Value);
				Assert.NotEmpty(document.Element("body").Elements("textsection"));
			}
		}
	}
}
