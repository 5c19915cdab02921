using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Pelvito.Renode.Utilities.Binding;

// Attach before calling, so native code has a callback to invoke.
var library = NativeLibrary.Load("example", Assembly.GetExecutingAssembly(), null);
var attach = Marshal.GetDelegateForFunctionPointer<AttachFuncIntPtrStringUInt64>(NativeLibrary.GetExport(library, "example_attach"));
var call = Marshal.GetDelegateForFunctionPointer<FuncIntPtrStringUInt64>(NativeLibrary.GetExport(library, "example_call"));

// Native code keeps this pointer, so the delegate must stay referenced while it may be called.
FuncIntPtrStringUInt64 callback = (text, number) =>
{
    Console.WriteLine($"callback received \"{text}\" and {number}");
    // For "hello" and 42 this returns 5 + 42 = 47, which the native call passes back.
    return (IntPtr)(text.Length + (long)number);
};
attach(callback);
Console.WriteLine($"native code got back {call("hello", 42)}");
GC.KeepAlive(callback);
