/*
 * Marks a binding list as a list of content sources.
 */
using System.ComponentModel;

namespace web2book {
	public interface IContentSourceList : IBindingList {
	}

}
