// Stand-in for the simulation program's One-Window companion add-in (Rennetor.LiveLink.SOLIDWORKS.OneWindow.dll),
// which runs the simulation desktop inside the SolidWorks window. SolidWorks loads it as an add-in; the
// SolidWorks add-in gets it through GetAddInObject and asks it for its IOneWindowAutomation (a late-bound
// GetAutomationInterface call). It prints every call it receives as "onewindow <- Member args". Send makes the
// calls the simulation program makes back into the add-in's interface that it got in Initialize.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using SolidWorks.Interop.swpublished;

namespace Rennetor.LiveLink.SOLIDWORKS.OneWindow
{
	[Guid("29055068-5A94-4E52-BD02-E1DE21C004BE")]
	[ComVisible(true)]
	public class OneWindowAddin : ISwAddin
	{
		readonly OneWindowAutomation _automation = new OneWindowAutomation();

		public bool ConnectToSW(object ThisSW, int Cookie)
		{
			Console.WriteLine("onewindow: connected, cookie " + Cookie);
			return true;
		}

		public bool DisconnectFromSW()
		{
			Console.WriteLine("onewindow: disconnected");
			return true;
		}

		public object GetAutomationInterface()
		{
			return _automation;
		}

		/// <summary>A call of the simulation program on the add-in's interface (a method, or a property to read or
		/// set); text arguments are converted to the parameter types.</summary>
		public object Send(string member, string[] args)
		{
			object target = _automation.BidirectionalInterface ?? throw new InvalidOperationException("The add-in has not initialized the One-Window add-in.");
			Console.WriteLine("onewindow -> " + member + (args.Length > 0 ? " " + string.Join(" ", args) : ""));
			PropertyInfo property = target.GetType().GetProperty(member);
			if (property != null && args.Length == 1)
			{
				property.SetValue(target, Convert.ChangeType(args[0], property.PropertyType));
				return null;
			}
			if (property != null)
			{
				return property.GetValue(target);
			}
			MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == args.Length)
				?? throw new MissingMethodException(target.GetType().Name, member);
			return method.Invoke(target, method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray());
		}
	}

	/// <summary>The companion's automation interface: shows what the SolidWorks add-in sends.</summary>
	public class OneWindowAutomation : IOneWindowAutomation
	{
		static void Received(string member, params object[] args)
		{
			Console.WriteLine("onewindow <- " + member + (args.Length > 0 ? " " + string.Join(" ", args) : ""));
		}

		public bool IsSelectionChanged { get; set; }

		public IBidirectionalInterface BidirectionalInterface { get; private set; }

		public void Initialize(IBidirectionalInterface bidirectionalInterface, IResourceHandler resourceHandler)
		{
			BidirectionalInterface = bidirectionalInterface;
			Received("Initialize", bidirectionalInterface?.GetType().Name ?? "null", resourceHandler?.GetType().Name ?? "null");
		}

		public void SwitchToSolidWorksDoc() { Received("SwitchToSolidWorksDoc"); }
		public void OpenOneWindowFile(object mphFile) { Received("OpenOneWindowFile", mphFile); }
		public void SaveModel(object mphFile) { Received("SaveModel", mphFile); }
		public void NewRennetorModel() { Received("NewRennetorModel"); }
		public void OpenRennetorModel() { Received("OpenRennetorModel"); }
		public void OpenAppLib() { Received("OpenAppLib"); }
		public void OpenModLib() { Received("OpenModLib"); }
		public void HideAll(bool hide) { Received("HideAll", hide); }
		public void ShowLogTab() { Received("ShowLogTab"); }
		public void ShowProgressTab() { Received("ShowProgressTab"); }
		public void CreateCadTestRunner() { Received("CreateCadTestRunner"); }
		public void RunAction(string actionTag) { Received("RunAction", actionTag); }
	}
}
