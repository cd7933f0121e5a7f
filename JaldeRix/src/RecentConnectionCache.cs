/*
 * Keeps the list of recently used connections as an XML file in a folder under the machine-wide
 * common application data directory. Load reads the file into RecentConnection entries, first
 * creating an empty file if none exists. Save writes the whole list back, replacing the file. Each
 * entry becomes one Connection element whose attributes hold its address, port, API key, type name
 * and last-access time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;

namespace JaldeRix
{
    /// <summary>
    /// Represents the list of recently used connections, stored in an XML file.
    /// </summary>
    public class RecentConnectionCache : List<RecentConnection>
    {
        public static string Directory
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pritara");
            }
        }

        public static string Filename
        {
            get
            {
                return System.IO.Path.Combine(Directory, "recentconnections.xml");
            }
        }

        public static RecentConnectionCache Load()
        {
            if (!System.IO.File.Exists(Filename))
            {
                var cache = new RecentConnectionCache();
                // Creating an empty file first means the open below always finds a file, so a
                // first run yields an empty cache rather than an exception.
                cache.Save();
            }

            using (var stream = System.IO.File.OpenRead(Filename))
            {
                return Load(stream);
            }
        }

        public static RecentConnectionCache Load(Stream stream)
        {
            // DTD processing is prohibited and no resolver is set, so no DTD or external resource
            // is read while parsing.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(stream, settings))
            {
                var cache = new RecentConnectionCache();
                // Every Connection element at any depth becomes an entry; a missing attribute, or
                // a type name that is not a ConnectionType member, makes the whole load throw.
                cache.AddRange(
                    XElement.Load(reader)
                        .Descendants("Connection")
                        .Select(c => new RecentConnection { Address = c.Attribute("address").Value, Port = c.Attribute("port").Value, APIKey = c.Attribute("apiKey").Value, Type = (RecentConnection.ConnectionType)Enum.Parse(typeof(RecentConnection.ConnectionType), c.Attribute("type").Value), LastAccessed = (DateTime)c.Attribute("lastAccessed") }));
                return cache;
            }
        }

        public void Save()
        {
			// The permission change runs only when this call creates the directory; a directory
			// that already exists keeps its current access rules.
			if (!System.IO.Directory.Exists(Directory))
			{
			    System.IO.Directory.CreateDirectory(Directory);

			    /// Allow the Users group to modify the contents of this directory
			    System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(Directory);
			    DirectorySecurity d_Security = d.GetAccessControl();
			    // InheritOnly applies the Modify grant to the files and subfolders created inside
			    // the directory, not to the directory itself.
			    FileSystemAccessRule accessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
			    bool isModified = false;
			    d_Security.ModifyAccessRule(AccessControlModification.Add, accessRule, out isModified);
			    d.SetAccessControl(d_Security);
			}

            // FileMode.Create overwrites any existing file, so the saved list fully replaces the
            // previous contents.
            using (FileStream o = File.Open(Filename, FileMode.Create))
            {
                this.Save(o);
            }
        }

        public void Save(Stream stream)
        {
            // An entry with a null Address, Port or APIKey cannot be written, because XAttribute
            // rejects null values.
            var xml = new XElement(
                "RecentConnectionCache",
                from connection in this
                select new XElement("Connection", new XAttribute("address", connection.Address), new XAttribute("port", connection.Port), new XAttribute("apiKey", connection.APIKey), new XAttribute("type", connection.Type), new XAttribute("lastAccessed", connection.LastAccessed)));
            xml.Save(stream);
        }
    }
}
