/*
 * Describes the XWord crossword source type to the host. It reports fixed capabilities and names,
 * creates XWordSource items through MakeSource, recognises them through IsType and lists them in a
 * binding list, while the customize, difference and XML members do nothing or return null.
 */
using System;
using System.Xml;

namespace web2book {
	public class ReadXWord : ISource {
		public string HtmlHelp {
			get { return null; }
		}
		public IContentSourceList DataSource {
			get { return new ContentSourceBindingList<XWordSource>(this); }
		}

		public bool IsType(ContentSource cs) {
			return cs is XWordSource;
		}

		public string[] PrimaryFields {
			get {
				return new string[] { "Enabled", "Name", "Url" };
			}
		}

		public bool HasVolatileContent {
			get { return true; }
		}
		public bool HasItemCustomizeUI {
			get { return false; }
		}
		public bool HasGroupCustomizeUI {
			get { return false; }
		}
		public bool CanPublish {
			get { return true; }
		}
		public string SourceName {
			get { return "XWord Crossword"; }
		}
		public string ElementName {
			get { return "XWord"; }
		}
		public ContentSource MakeSource() {
			return new XWordSource();
		}

		public string FileNamePrefix {
			get { return "xw"; }
		}

		public void CustomizeItem(ContentSource cs, EventHandler test, EventHandler publish) {
		}
		public void CustomizeGroup() {
		}
		public string DescribeDifferences(ContentSource publishedSource, ContentSource mySource) {
			return null;
		}

		/// <summary>
		/// Both are virtual and empty, so this source keeps no settings of its own in XML unless a
		/// subclass overrides them.
		/// </summary>
		public virtual void Write(XmlWriter xw) {
		}
		public virtual void Read(XmlReader xr) {
		}

	}

}
