/*
 * Gives access to the add-in module instance and its Excel application events.
 */
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using AddinExpress.XL;

namespace AddinExpress.AddIns.Common
{
	[ComVisible(false)]
	public interface IMainModule
	{
		AddinExpress.MSO.ADXExcelAppEvents GetEvents();
		ADXAddinModule Instance { get; }
	}
}
