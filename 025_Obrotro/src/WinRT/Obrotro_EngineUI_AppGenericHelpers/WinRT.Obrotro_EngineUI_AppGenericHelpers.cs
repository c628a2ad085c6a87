/*
 * Native-callable entry points that let WinRT callers use managed enumerators of IEnumerable and
 * read-only lists of DependencyObject through their ABI vtables. Each method takes the native this
 * pointer and zeroes its out parameters. It then forwards to the matching IEnumeratorMethods or
 * IReadOnlyListMethods call for the object behind that pointer and converts the managed result
 * into its ABI form. Any exception is recorded with SetErrorInfo and returned as an HRESULT, while
 * success returns 0 (S_OK). Initialized exposes the result of Init, which the static field
 * initializer runs once when the class is first used.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Runtime.Versioning;
using System.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Media;
using ABI.System.Collections.Generic;
using WinRT;

#pragma warning disable CSWINRT3001 // Missing WinRT projection type support
#pragma warning disable CSWINRT3002 // Missing WinRT ABI type support

namespace WinRT.Obrotro_EngineUI_AppGenericHelpers
{
    static partial class IEnumerator_System_Collections_IEnumerable
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
    

        /// <summary>
        /// Reports MoveNext as an ABI boolean byte, 1 for true and 0 for false, because
        /// UnmanagedCallersOnly methods accept only blittable parameter types and bool is not one.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(IntPtr thisPtr, byte* __return_value__)
        {
            // The result slot is zeroed before the try, so a failing call leaves the caller
            // reading false alongside the error HRESULT.
            var __result = default(bool);
            *__return_value__ = default;
            
            try
            {

                __result = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __result ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                // Error info is set before the HRESULT is returned so the native caller can
                // retrieve the exception's details.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        /// <summary>
        /// Converts the caller's buffer of __itemsSize entries to a managed array and lets
        /// Abi_GetMany_3 fill it. It then copies the entries back into items and returns how many
        /// were retrieved.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            var __result = default(uint);
            *__return_value__ = default;
            
            global::System.Collections.IEnumerable[] __items = MarshalInterface<global::System.Collections.IEnumerable>.FromAbiArray((__itemsSize, items));

            try
            {

                __result = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_GetMany_3(thisPtr, ref __items);
                MarshalInterface<global::System.Collections.IEnumerable>.CopyManagedArray(__items, items);
                *__return_value__ = __result;
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        /// <summary>
        /// Returns the current IEnumerable as an interface pointer produced by
        /// MarshalInterface.FromManaged.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(IntPtr thisPtr, IntPtr* __return_value__)
        {
            global::System.Collections.IEnumerable __result = default;
            *__return_value__ = default;
            
            try
            {

                __result = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_get_Current_0(thisPtr);
                *__return_value__ = MarshalInterface<global::System.Collections.IEnumerable>.FromManaged(__result);
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        /// <summary>
        /// HasCurrent uses the same 1 or 0 byte encoding as MoveNext.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(IntPtr thisPtr, byte* __return_value__)
        {
            var __result = default(bool);
            *__return_value__ = default;
            
            try
            {

                __result = ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.IEnumerable>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __result ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

    }
}
namespace WinRT.Obrotro_EngineUI_AppGenericHelpers
{
    static partial class IReadOnlyList_Microsoft_UI_Xaml_DependencyObject
    {
        internal static bool Initialized => _initialized;
        private static readonly bool _initialized = Init();
    

        /// <summary>
        /// The index is passed through unchanged. A failure inside Abi_GetAt_0, such as an
        /// out-of-range index, comes back as its exception's HRESULT with the output left at zero.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(IntPtr thisPtr, uint index, IntPtr* __return_value__)
        {
            global::Microsoft.UI.Xaml.DependencyObject __result = default;
            *__return_value__ = default;
            
            try
            {

                __result = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = ABI.Microsoft.UI.Xaml.DependencyObject.FromManaged(__result);
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        /// <summary>
        /// FromAbi turns the native value pointer into a managed DependencyObject before the
        /// search. The position goes through the local __index and is written to *index only after
        /// the call returns, so a failure leaves both outputs at 0.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(IntPtr thisPtr, IntPtr value, uint* index, byte* __return_value__)
        {
            var __result = default(bool);
            *index = default;
            *__return_value__ = default;
            
            uint __index = 0;

            try
            {

                __result = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_IndexOf_2(thisPtr, ABI.Microsoft.UI.Xaml.DependencyObject.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = __result ? (byte)1 : (byte)0;
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        /// <summary>
        /// Same pattern as the enumerator's GetMany, with startIndex giving the first list position
        /// to copy. The result is the number of elements placed in items.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(IntPtr thisPtr, uint startIndex, int __itemsSize, IntPtr items, uint* __return_value__)
        {
            var __result = default(uint);
            *__return_value__ = default;
            
            global::Microsoft.UI.Xaml.DependencyObject[] __items = ABI.Microsoft.UI.Xaml.DependencyObject.FromAbiArray((__itemsSize, items));

            try
            {

                __result = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                Marshaler<global::Microsoft.UI.Xaml.DependencyObject>.CopyManagedArray(__items, items);
                *__return_value__ = __result;
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

        /// <summary>
        /// Reports the list's element count, or 0 alongside an error HRESULT if the call throws.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(IntPtr thisPtr, uint* __return_value__)
        {
            var __result = default(uint);
            *__return_value__ = default;
            
            try
            {

                __result = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_get_Size_1(thisPtr);
                *__return_value__ = __result;
            }
            catch (Exception __exception__)
            {
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }

            return 0;
        }

    }
}
