/*
 * Holds two plain strings, an antecedent and a dependent, with no behavior.
 */
using System.Management;
using System.Windows;

using TempManage.Utils;

namespace TempManage.Services
{
	public struct USBControllerDevice
	{
		public string Antecedent;
		public string Dependent;
	}
}
