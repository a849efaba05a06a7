using System;
using System.Runtime.InteropServices;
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
	}
}
