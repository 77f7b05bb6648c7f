/*
 * Describes a group of content sources of one kind: its list, the fields shown first, what
 * customizing and publishing it offers, how it makes a new source, and how it saves and loads
 * itself as XML.
 */
using System;
using System.Xml;

namespace web2book {
	public interface ISource {
		string HtmlHelp { get; }
		IContentSourceList DataSource { get; }
		bool IsType(ContentSource cs);
		string[] PrimaryFields { get; }
		bool HasVolatileContent { get; }
		bool HasItemCustomizeUI { get; }
		bool HasGroupCustomizeUI { get; }
		bool CanPublish { get; }
		string SourceName { get; }
		string ElementName { get; }
		ContentSource MakeSource();
		string FileNamePrefix { get; }
		void CustomizeItem(ContentSource cs, EventHandler test, EventHandler publish);
		void CustomizeGroup();
		string DescribeDifferences(ContentSource publishedSource, ContentSource mySource);
		void Write(XmlWriter xw);
		void Read(XmlReader xr);
	}

}
