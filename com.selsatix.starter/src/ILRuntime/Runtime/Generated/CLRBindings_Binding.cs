/*
 * Lets interpreted scripts call a small set of host members through the ILRuntime AppDomain using
 * static stubs instead of reflection. Each binding class has a Register method that looks up
 * members on one host type with the same binding flags, then passes each MethodBase or FieldInfo
 * to the AppDomain along with a stub. A method stub reads its arguments from the interpreter stack
 * starting at the top slot and frees each slot it reads. It then calls the real host member and
 * writes any result into the lowest slot it consumed, returning the new stack top. Field bindings
 * instead receive the target object directly and cast it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class com_selsatix_starter_CatmullRomSpline_Binding
    {
        /// <summary>
        /// Binds valueAt(float), both approximate overloads and the spanCount field. The two
        /// approximate overloads are told apart only by their args arrays, so each array must match
        /// its overload's exact parameter list for the right stub to be attached.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly hides members inherited from a base class, so every bound member must
            // be declared on the type itself. Public and NonPublic together let non-public members
            // bind too.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(com.selsatix.starter.CatmullRomSpline);
            args = new Type[]{typeof(System.Single)};
            method = type.GetMethod("valueAt", flag, null, args, null);
            // After this call, a script call to valueAt(float) runs the valueAt_0 stub below
            // instead of a reflective invoke.
            app.RegisterCLRMethodRedirection(method, valueAt_0);
            args = new Type[]{typeof(UnityEngine.Vector2)};
            method = type.GetMethod("approximate", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, approximate_1);
            args = new Type[]{typeof(UnityEngine.Vector2), typeof(System.Int32)};
            method = type.GetMethod("approximate", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, approximate_2);

            // Registering both a getter and a setter lets scripts read and write spanCount
            // directly on the host object.
            field = type.GetField("spanCount", flag);
            app.RegisterCLRFieldGetter(field, get_spanCount_0);
            app.RegisterCLRFieldSetter(field, set_spanCount_0);

        }



        /// <summary>
        /// The target arrives boxed as object, and the int field is boxed again on return.
        /// </summary>
        static object get_spanCount_0(ref object o)
        {
            return ((com.selsatix.starter.CatmullRomSpline)o).spanCount;
        }
        /// <summary>
        /// The (System.Int32) unboxing throws InvalidCastException unless v holds an int. The cast
        /// reaches a reference type, so the assignment changes the object that o points to.
        /// </summary>
        static void set_spanCount_0(ref object o, object v)
        {
            ((com.selsatix.starter.CatmullRomSpline)o).spanCount = (System.Int32)v;
        }
    }

    /// <summary>
    /// Binds the static Instance getter and the instance methods GetStartParam, Exit and
    /// SendMessage.
    /// </summary>
    unsafe class com_selsatix_starter_IPlatform_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(com.selsatix.starter.IPlatform);
            args = new Type[]{};
            // The property getter is found by its compiled accessor name get_Instance, with an
            // empty parameter list.
            method = type.GetMethod("get_Instance", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Instance_0);
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("GetStartParam", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetStartParam_1);
            args = new Type[]{};
            method = type.GetMethod("Exit", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Exit_2);
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("SendMessage", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, SendMessage_3);
        }



        /// <summary>
        /// A static getter with no arguments consumes no slots, so __ret is the current top and the
        /// result is pushed there. If the host value is a cross-binding adaptor, the script-side
        /// instance it wraps is pushed instead, so scripts get their own object rather than the
        /// adaptor.
        /// </summary>
        static StackObject* get_Instance_0(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = com.selsatix.starter.IPlatform.Instance;

            object obj_result_of_this_method = result_of_this_method;
            if(obj_result_of_this_method is CrossBindingAdaptorType)
            {    
                return ILIntepreter.PushObject(__ret, __mStack, ((CrossBindingAdaptorType)obj_result_of_this_method).ILInstance);
            }
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Takes two slots, with the instance below the string argument. The argument at esp-1 is
        /// read and freed first, then the instance at esp-2. The result is pushed into the instance
        /// slot: with esp at slot 10, the instance sits at 8, the key at 9, the result goes to 8,
        /// and the new top is 9.
        /// </summary>
        static StackObject* GetStartParam_1(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);
            StackObject* ptr_of_this_method;
            StackObject* __esp_param1 = ILIntepreter.Minus(__esp, 1);

            // CheckCLRTypes adapts the raw stack value to the declared parameter type before the
            // explicit cast.
            System.String param1 = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(__esp_param1, __domain, __mStack));
            __intp.Free(__esp_param1);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            // The explicit cast throws InvalidCastException if the value in the slot is not an
            // IPlatform, and this happens before the host method runs.
            com.selsatix.starter.IPlatform instance_of_this_method = (com.selsatix.starter.IPlatform)typeof(com.selsatix.starter.IPlatform).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // A null instance fails here with NullReferenceException, after both slots have
            // already been freed.
            var result_of_this_method = instance_of_this_method.GetStartParam(param1);
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// For this void instance method, only the instance slot is consumed. Returning __ret
        /// unchanged leaves nothing on the stack, so the call shrinks it by one.
        /// </summary>
        static StackObject* Exit_2(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            StackObject* __ret = ILIntepreter.Minus(__esp, 1);
            StackObject* ptr_of_this_method;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            com.selsatix.starter.IPlatform instance_of_this_method = (com.selsatix.starter.IPlatform)typeof(com.selsatix.starter.IPlatform).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.Exit();

            return __ret;
        }

        /// <summary>
        /// Uses the same layout as GetStartParam_1: instance at esp-2, string at esp-1. The return
        /// value of SendMessage is pushed into the instance slot.
        /// </summary>
        static StackObject* SendMessage_3(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);
            StackObject* ptr_of_this_method;
            StackObject* __esp_param1 = ILIntepreter.Minus(__esp, 1);

            System.String param1 = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(__esp_param1, __domain, __mStack));
            __intp.Free(__esp_param1);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            com.selsatix.starter.IPlatform instance_of_this_method = (com.selsatix.starter.IPlatform)typeof(com.selsatix.starter.IPlatform).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.SendMessage(param1);
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }

    /// <summary>
    /// Binds only the two string fields userId and classId. This Register redirects no methods.
    /// </summary>
    unsafe class com_selsatix_starter_StartConfig_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(com.selsatix.starter.StartConfig);

            field = type.GetField("userId", flag);
            app.RegisterCLRFieldGetter(field, get_userId_0);
            app.RegisterCLRFieldSetter(field, set_userId_0);
            field = type.GetField("classId", flag);
            app.RegisterCLRFieldGetter(field, get_classId_1);
            app.RegisterCLRFieldSetter(field, set_classId_1);


        }



        /// <summary>
        /// Returns the string reference as stored, so a null field comes back as null.
        /// </summary>
        static object get_userId_0(ref object o)
        {
            return ((com.selsatix.starter.StartConfig)o).userId;
        }
        /// <summary>
        /// A non-string value makes the cast throw InvalidCastException. A null v is stored as
        /// null.
        /// </summary>
        static void set_userId_0(ref object o, object v)
        {
            ((com.selsatix.starter.StartConfig)o).userId = (System.String)v;
        }
        static object get_classId_1(ref object o)
        {
            return ((com.selsatix.starter.StartConfig)o).classId;
        }
        static void set_classId_1(ref object o, object v)
        {
            ((com.selsatix.starter.StartConfig)o).classId = (System.String)v;
        }
    }

    /// <summary>
    /// Binds only the static getter for config.
    /// </summary>
    unsafe class com_selsatix_starter_Starter_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(com.selsatix.starter.Starter);
            args = new Type[]{};
            // The lookup uses the accessor name get_config, so config must be a static property
            // declared on Starter. A field of that name would not be found by this GetMethod call.
            method = type.GetMethod("get_config", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_config_0);
        }



        /// <summary>
        /// Follows the same pattern as get_Instance_0: no slots are consumed, and a cross-binding
        /// adaptor is unwrapped to its script instance before pushing.
        /// </summary>
        static StackObject* get_config_0(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = com.selsatix.starter.Starter.config;

            object obj_result_of_this_method = result_of_this_method;
            if(obj_result_of_this_method is CrossBindingAdaptorType)
            {    
                return ILIntepreter.PushObject(__ret, __mStack, ((CrossBindingAdaptorType)obj_result_of_this_method).ILInstance);
            }
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }

    /// <summary>
    /// Binds two static helpers, both of which return nothing.
    /// </summary>
    unsafe class com_selsatix_starter_TextureTools_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(com.selsatix.starter.TextureTools);
            // The order matters: the RenderTexture parameter comes first and the Texture2D second,
            // matching the stub's param0 and param1.
            args = new Type[]{typeof(UnityEngine.RenderTexture), typeof(UnityEngine.Texture2D)};
            method = type.GetMethod("AppendToTexture", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, AppendToTexture_0);
            args = new Type[]{typeof(UnityEngine.Texture2D)};
            method = type.GetMethod("ClearTexture", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, ClearTexture_1);
        }



        /// <summary>
        /// This static method has no instance slot, so param0 sits at esp-2 and param1 at esp-1.
        /// The stub reads them top down, param1 first, but passes them in declared order. As a void
        /// call it returns __ret, the slot param0 occupied, which pops both arguments.
        /// </summary>
        static StackObject* AppendToTexture_0(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);
            StackObject* ptr_of_this_method;
            StackObject* __esp_param1 = ILIntepreter.Minus(__esp, 1);

            UnityEngine.Texture2D param1 = (UnityEngine.Texture2D)typeof(UnityEngine.Texture2D).CheckCLRTypes(StackObject.ToObject(__esp_param1, __domain, __mStack));
            __intp.Free(__esp_param1);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            UnityEngine.RenderTexture param0 = (UnityEngine.RenderTexture)typeof(UnityEngine.RenderTexture).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            com.selsatix.starter.TextureTools.AppendToTexture(param0, param1);

            return __ret;
        }

        /// <summary>
        /// The single argument sits at esp-1. Returning that same address pops it and pushes
        /// nothing.
        /// </summary>
        static StackObject* ClearTexture_1(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            StackObject* __ret = ILIntepreter.Minus(__esp, 1);
            StackObject* ptr_of_this_method;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            UnityEngine.Texture2D param0 = (UnityEngine.Texture2D)typeof(UnityEngine.Texture2D).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            com.selsatix.starter.TextureTools.ClearTexture(param0);

            return __ret;
        }
    }

    /// <summary>
    /// Binds the Spline getter and registers an array factory for UIPath.
    /// </summary>
    unsafe class com_selsatix_starter_UIPath_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(com.selsatix.starter.UIPath);
            args = new Type[]{};
            method = type.GetMethod("get_Spline", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Spline_0);
            // The lambda lets the interpreter allocate UIPath[s] when a script creates an array of
            // this type, where s is the requested length. A negative s makes the array creation
            // throw OverflowException.
            app.RegisterCLRCreateArrayInstance(type, s => new com.selsatix.starter.UIPath[s]);
        }



        /// <summary>
        /// For this instance getter, the UIPath sits at esp-1 and the Spline result replaces it.
        /// The result is unwrapped first if it is a cross-binding adaptor, so the stack height
        /// stays the same.
        /// </summary>
        static StackObject* get_Spline_0(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            StackObject* ptr_of_this_method;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            com.selsatix.starter.UIPath instance_of_this_method = (com.selsatix.starter.UIPath)typeof(com.selsatix.starter.UIPath).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // A null UIPath in the slot throws NullReferenceException at this property access.
            var result_of_this_method = instance_of_this_method.Spline;

            object obj_result_of_this_method = result_of_this_method;
            if(obj_result_of_this_method is CrossBindingAdaptorType)
            {    
                return ILIntepreter.PushObject(__ret, __mStack, ((CrossBindingAdaptorType)obj_result_of_this_method).ILInstance);
            }
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }

    unsafe partial class DG_Tweening_DOTween_Binding
    {
        /// <summary>
        /// Binds Sequence() and the float overload of To. The args array selects
        /// To(DOGetter&lt;float&gt;, DOSetter&lt;float&gt;, float, float) from DOTween's many To
        /// overloads.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(DG.Tweening.DOTween);
            args = new Type[]{};
            method = type.GetMethod("Sequence", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Sequence_0);
            args = new Type[]{typeof(DG.Tweening.Core.DOGetter<System.Single>), typeof(DG.Tweening.Core.DOSetter<System.Single>), typeof(System.Single), typeof(System.Single)};
            method = type.GetMethod("To", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, To_1);
        }



        /// <summary>
        /// With no arguments, __ret equals esp and the new sequence is pushed at the top. Unlike
        /// the getter stubs above, no adaptor check is made before pushing.
        /// </summary>
        static StackObject* Sequence_0(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = DG.Tweening.DOTween.Sequence();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }

    unsafe partial class com_selsatix_starter_CatmullRomSpline_Binding
    {
        /// <summary>
        /// Reads the float first, then the spline, and calls valueAt with the float. Both slots are
        /// freed before valueAt runs.
        /// </summary>
        static StackObject* valueAt_0(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The float argument sits at esp-1 and the instance at esp-2; the point replaces the
            // instance slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);
            StackObject* ptr_of_this_method;
            StackObject* __esp_param1 = ILIntepreter.Minus(__esp, 1);

            System.Single param1 = (System.Single)typeof(System.Single).CheckCLRTypes(StackObject.ToObject(__esp_param1, __domain, __mStack));
            __intp.Free(__esp_param1);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            com.selsatix.starter.CatmullRomSpline instance_of_this_method = (com.selsatix.starter.CatmullRomSpline)typeof(com.selsatix.starter.CatmullRomSpline).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.valueAt(param1);
            // Vector2 has no value type binder here, so it is pushed boxed.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Takes a Vector2 at esp-1 and the spline at esp-2. The float result goes into the
        /// spline's slot instead of going through PushObject.
        /// </summary>
        static StackObject* approximate_1(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);
            StackObject* ptr_of_this_method;
            StackObject* __esp_param1 = ILIntepreter.Minus(__esp, 1);

            // The Vector2 comes back from ToObject boxed and is unboxed here, so the slot must
            // hold a Vector2.
            UnityEngine.Vector2 param1 = (UnityEngine.Vector2)typeof(UnityEngine.Vector2).CheckCLRTypes(StackObject.ToObject(__esp_param1, __domain, __mStack));
            __intp.Free(__esp_param1);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            com.selsatix.starter.CatmullRomSpline instance_of_this_method = (com.selsatix.starter.CatmullRomSpline)typeof(com.selsatix.starter.CatmullRomSpline).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.approximate(param1);
            // A float result is kept in the slot itself rather than in __mStack.
            __ret->ObjectType = ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            // Returning __ret + 1 marks exactly one slot as used. With esp at 10 and the arguments
            // at 8 and 9, the float lands at 8 and the new top is 9.
            return __ret + 1;
        }

        /// <summary>
        /// The int is read first from the top, then the point, then the spline. The selection is by
        /// position only, so the slot layout must match the overload's order.
        /// </summary>
        static StackObject* approximate_2(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Three slots: the instance at esp-3, the point at esp-2 and near at esp-1.
            StackObject* __ret = ILIntepreter.Minus(__esp, 3);
            StackObject* ptr_of_this_method;
            StackObject* __esp_param2 = ILIntepreter.Minus(__esp, 1);

            // The int argument is unboxed from the value CheckCLRTypes returns. A value of another
            // boxed type would throw InvalidCastException.
            System.Int32 param2 = (System.Int32)typeof(System.Int32).CheckCLRTypes(StackObject.ToObject(__esp_param2, __domain, __mStack));
            __intp.Free(__esp_param2);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            UnityEngine.Vector2 param1 = (UnityEngine.Vector2)typeof(UnityEngine.Vector2).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            com.selsatix.starter.CatmullRomSpline instance_of_this_method = (com.selsatix.starter.CatmullRomSpline)typeof(com.selsatix.starter.CatmullRomSpline).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.approximate(param1, param2);
            __ret->ObjectType = ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            // Three slots are consumed and one float is produced, so the stack shrinks by two:
            // with esp at 10, the float lands at 7 and the new top is 8.
            return __ret + 1;
        }
    }

    unsafe partial class DG_Tweening_DOTween_Binding
    {
        /// <summary>
        /// Reads the arguments top down (duration, end value, setter, getter), frees each slot, and
        /// passes them to DOTween.To in declared order.
        /// </summary>
        static StackObject* To_1(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Static with four arguments: getter at esp-4, setter at esp-3, end value at esp-2 and
            // duration at esp-1. The delegates are host delegates the script handed over.
            StackObject* __ret = ILIntepreter.Minus(__esp, 4);
            StackObject* ptr_of_this_method;
            StackObject* __esp_param3 = ILIntepreter.Minus(__esp, 1);

            System.Single param3 = (System.Single)typeof(System.Single).CheckCLRTypes(StackObject.ToObject(__esp_param3, __domain, __mStack));
            __intp.Free(__esp_param3);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.Single param2 = (System.Single)typeof(System.Single).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            // The setter and getter are cast to their exact generic delegate types. A delegate of
            // any other type in those slots makes the cast throw.
            DG.Tweening.Core.DOSetter<System.Single> param1 = (DG.Tweening.Core.DOSetter<System.Single>)typeof(DG.Tweening.Core.DOSetter<System.Single>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 4);
            DG.Tweening.Core.DOGetter<System.Single> param0 = (DG.Tweening.Core.DOGetter<System.Single>)typeof(DG.Tweening.Core.DOGetter<System.Single>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = DG.Tweening.DOTween.To(param0, param1, param2, param3);

            // The tween replaces the getter slot, so four slots become one. As in Sequence_0, it
            // is pushed without an adaptor check.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
}
