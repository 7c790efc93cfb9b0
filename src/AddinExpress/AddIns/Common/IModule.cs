/*
 * Contract for modules that receive ribbon tab, group and box objects, toggle their buttons and
 * undo an operation by identifier.
 */
using System.Runtime.InteropServices;
using AddinExpress.XL;
using AddinExpress.MSO;

namespace AddinExpress.AddIns.Common
{
	[ComVisible(false)]
	public interface IModule
	{
		void GetRibbonTab(ADXRibbonTab tab);
		void GetRibbonGroup(ADXRibbonGroup group);
		void GetRibbonBox(ADXRibbonBox box);
		void EnableButtons(bool enable);
		void Undo(string operationId);
	}
}
