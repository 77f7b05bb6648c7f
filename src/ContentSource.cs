/*
 * Base for every content source: it holds a name, a comment and an enabled flag. Subclasses supply
 * the element name and the HTML for a given display width, height and depth, adding to a log as
 * they go. Two sources match when their names are equal, and CleanUp does nothing unless
 * overridden.
 */
using System;
using System.Text;

namespace web2book {
	[Serializable]
	public abstract class ContentSource {
		string name;
		string comment;
		bool enabled;

		public ContentSource (string name, string comment, bool enabled) {
			this.name = name;
			this.comment = comment;
			this.enabled = enabled;
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}
		public string Comment {
			get { return comment; }
			set { comment = value; }
		}
		public bool Enabled {
			get { return enabled; }
			set { enabled = value; }
		}

		public abstract string ElementName {
			get;
		}

		public virtual bool Match(ContentSource cs) {
			return cs != null && cs.Name == name;
		}

		public abstract string GetHtml(ISource mySourceGroup, int displayWidth, int displayHeight, int displayDepth, StringBuilder log);

		public virtual void CleanUp () {
		}
	}

}
