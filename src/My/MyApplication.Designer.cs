using Microsoft.VisualBasic.ApplicationServices;
using global::System;
using global::System.CodeDom.Compiler;
using global::System.ComponentModel;
using global::System.Diagnostics;

namespace ImgConv.My;


[EditorBrowsable(EditorBrowsableState.Never)]
[GeneratedCode("MyTemplate", "10.0.0.0")]
internal class MyApplication : ConsoleApplicationBase
{
	public MyApplication()
	{
	}
}
