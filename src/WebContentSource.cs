/*
 * Adds a URL to a content source. Two web sources match only when the other is also a web source
 * with an equal URL and, through the base check, an equal name.
 */
using System;

namespace web2book {
	[Serializable]
	public abstract class WebContentSource : ContentSource {
		protected string url;

		public WebContentSource (string name, string comment, bool enabled, string url) : 
			base(name, comment, enabled) {
			this.url = url;
		}

		public string Url {
			get { return url; }
			set { url = value; }
		}

		public override bool Match(ContentSource cs) {
			return cs is WebContentSource && ((WebContentSource)cs).url == url && base.Match(cs);
		}
	}

}
