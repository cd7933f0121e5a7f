using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EVRONO.Windows;
using Xunit;

namespace EVRONO.Tests
{
	/// <summary>
	/// The program's string table, read through its designer class (built into this assembly with the resx,
	/// as EVRONO itself can't load under Mono).
	/// </summary>
	public class ResourceTests
	{
		[Fact]
		public void EveryStringIsPresentAndHelpTopicsLoadAsHelpDocuments()
		{
			PropertyInfo[] strings = typeof(Resource).GetProperties(BindingFlags.Public | BindingFlags.Static)
				.Where(p => p.PropertyType == typeof(string)).ToArray();
			Assert.Equal(362, strings.Length);
			Assert.Empty(strings.Where(p => p.GetValue(null) == null).Select(p => p.Name));

			// The six topics ResourceHelpTopicManager serves, checked the way HelpModel reads them.
			foreach (string topic in new[] { Resource.help_tuningsettings, Resource.help_registertypes, Resource.help_countmodes,
				Resource.help_canio, Resource.help_backuprestore, Resource.help_bluetooth })
			{
				XElement document = XDocument.Parse(topic).Element("helpdocument");
				XElement header = document.Element("header");
				Assert.NotEmpty(header.Element("keywords").Value);
				Assert.NotEmpty(header.Element("category").Value);
				Assert.NotEmpty(header.Element("title").Value);
				Assert.NotEmpty(document.Element("body").Elements("textsection"));
			}
		}
	}
}
