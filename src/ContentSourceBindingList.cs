/*
 * A binding list whose AddNew asks the owning source group to make the item, then adds it.
 */
using System.ComponentModel;

namespace web2book {
	public class ContentSourceBindingList<T> : BindingList<T>, IContentSourceList where T : ContentSource {
		ISource source;

		public ContentSourceBindingList (ISource source) {
			this.source = source;
		}

		protected override object AddNewCore () {
			T item = (T)source.MakeSource();
			Add(item);
			return item;
		}
	}

}
