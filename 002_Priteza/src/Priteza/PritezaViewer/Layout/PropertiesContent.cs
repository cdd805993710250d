/*
 * Base properties panel whose update, accept and reset hooks do nothing until a subclass overrides
 * them.
 */
using System.Windows.Controls;

namespace Priteza.PritezaViewer.Layout
{
	public class PropertiesContent : UserControl
	{
		#region Public methods

		public virtual void UpdateControls()
		{}

		public virtual void AcceptChanges()
		{}

		public virtual void ResetChanges()
		{}

		#endregion
	}
}
