using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ObveTia;
using Xunit;

namespace RalvaLia.Tests
{
	public class DeclarationsTests
	{
		[Fact]
		public void InteropTypesLoadAndTheControlInterfaceNamesItsClass()
		{
			Assert.NotEmpty(typeof(DratefenCtrlClass).Assembly.GetTypes());
			Assert.True(typeof(DratefenCtrl).IsAssignableFrom(typeof(DratefenCtrlClass)));
			CoClassAttribute coClass = (CoClassAttribute)Attribute.GetCustomAttribute(typeof(DratefenCtrl), typeof(CoClassAttribute));
			Assert.Equal(typeof(DratefenCtrlClass), coClass.CoClass);
		}

		class FakeControl : IConnectionPointContainer, IConnectionPoint
		{
			internal int Advised, Unadvised;
			public void EnumConnectionPoints(out IEnumConnectionPoints e) { e = null; }
			public void FindConnectionPoint(ref Guid riid, out IConnectionPoint point) { point = this; }
			public void GetConnectionInterface(out Guid iid) { iid = Guid.Empty; }
			public void GetConnectionPointContainer(out IConnectionPointContainer c) { c = this; }
			public void Advise(object sink, out int cookie) { cookie = ++Advised; }
			public void Unadvise(int cookie) { Unadvised += cookie; }
			public void EnumConnections(out IEnumConnections e) { e = null; }
		}

		[Fact]
		public void EventProviderDisposeUnadvisesItsSinks()
		{
			FakeControl control = new FakeControl();
			Type type = typeof(DratefenCtrlClass).Assembly.GetType("ObveTia._DDratefenCtrlEvents_EventProvider");
			object provider = Activator.CreateInstance(type, control);
			type.GetMethod("add_OnTick").Invoke(provider, new object[] { new _DDratefenCtrlEvents_OnTickEventHandler(s => { }) });
			type.GetMethod("add_OnStatus").Invoke(provider, new object[] { new _DDratefenCtrlEvents_OnStatusEventHandler(s => { }) });
			// the fake is no COM object, so its release throws once both sinks are unadvised
			Assert.Throws<ArgumentException>(() => ((IDisposable)provider).Dispose());
			Assert.Equal(1 + 2, control.Unadvised);
		}
	}
}
