/*
 * Tests the binding delegates in two ways. One test registers a managed callback through the
 * example library's attach export and checks that its call export delivers the same string and
 * number and returns the callback's result. The other reflects over every Func and AttachFunc
 * delegate and checks each name against its Invoke signature and its Cdecl convention.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Pelvito.Renode.Utilities.Binding;
using Xunit;

public class BinderTests
{
    [Fact]
    public void NativeCodeCallsTheAttachedCallbackAndGetsItsResult()
    {
        var library = NativeLibrary.Load("example", Assembly.GetExecutingAssembly(), null);
        var attach = Marshal.GetDelegateForFunctionPointer<AttachFuncIntPtrStringUInt64>(NativeLibrary.GetExport(library, "example_attach"));
        var call = Marshal.GetDelegateForFunctionPointer<FuncIntPtrStringUInt64>(NativeLibrary.GetExport(library, "example_call"));
        string receivedText = null;
        ulong receivedNumber = 0;
        FuncIntPtrStringUInt64 callback = (text, number) =>
        {
            receivedText = text;
            receivedNumber = number;
            return (IntPtr)(text.Length * 1000 + (long)number);
        };
        attach(callback);

        // The number needs more than 32 bits, so it only survives the round trip if it is passed
        // whole.
        var result = call("native", 0x1_0000_0007UL);

        // Without this, the collector could free the delegate while native code still holds it.
        GC.KeepAlive(callback);
        Assert.Equal("native", receivedText);
        Assert.Equal(0x1_0000_0007UL, receivedNumber);
        // "native" has length 6, so the expected result is 6 * 1000 + 0x1_0000_0007.
        Assert.Equal(new IntPtr(6000 + 0x1_0000_0007L), result);
    }

    [Fact]
    public void EveryDelegateMatchesItsName()
    {
        var delegates = typeof(AttachFuncIntPtrUInt32).Assembly.GetTypes().Where(t => t.Name.StartsWith("Func") || t.Name.StartsWith("AttachFunc")).ToList();
        Assert.NotEmpty(delegates);
        foreach (var type in delegates)
        {
            var invoke = type.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => p.ParameterType.Name);
            if (type.Name.StartsWith("Attach"))
            {
                Assert.Equal(typeof(void), invoke.ReturnType);
                // An attach delegate takes exactly one parameter, such as FuncIntPtrStringUInt64
                // for AttachFuncIntPtrStringUInt64.
                Assert.Equal(type.Name, "Attach" + parameters.Single());
            }
            else
            {
                // FuncIntPtrStringUInt64 must return IntPtr and take String then UInt64, in that
                // order.
                Assert.Equal(type.Name, "Func" + invoke.ReturnType.Name + string.Concat(parameters));
            }
            Assert.Equal(CallingConvention.Cdecl, type.GetCustomAttribute<UnmanagedFunctionPointerAttribute>().CallingConvention);
        }
    }
}
