using System;

namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Marked unsafe to match the binding classes it calls, whose handlers work on raw interpreter
    /// stack pointers.
    /// </summary>
    unsafe class CLRBindings
    {
        /// <summary>
        /// Initialize the CLR binding, please invoke this AFTER CLR Redirection registration
        /// </summary>
        public static void Initialize(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Each Register call finds its members by reflection using exact names and parameter
            // types. If a host member is renamed or its signature changes, GetMethod or GetField
            // returns null for that entry, so keep these classes in step with the host assemblies.
            System_DateTime_Binding.Register(app);
            // The com.selsatix.starter bindings cover the launcher's own host types: the start
            // config, the platform bridge, texture helpers and the UI path spline. Scripts reach
            // the app only through the members registered for them.
            com_selsatix_starter_Starter_Binding.Register(app);
            com_selsatix_starter_StartConfig_Binding.Register(app);
            System_String_Binding.Register(app);
            System_Int32_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_Object_Binding.Register(app);
            System_TimeSpan_Binding.Register(app);
            com_selsatix_starter_IPlatform_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_Int32_Action_Binding.Register(app);
            UnityEngine_WaitForSeconds_Binding.Register(app);
            UnityEngine_AudioSource_Binding.Register(app);
            // Delegate type bindings let scripts invoke host delegates such as Action and
            // Action<int> directly on the host side.
            System_Action_1_Int32_Binding.Register(app);
            System_Action_Binding.Register(app);
            System_NotSupportedException_Binding.Register(app);
            UnityEngine_LineRenderer_Binding.Register(app);
            UnityEngine_Camera_Binding.Register(app);
            UnityEngine_Vector2_Binding.Register(app);
            com_selsatix_starter_TextureTools_Binding.Register(app);
            UnityEngine_Vector3_Binding.Register(app);
            UnityEngine_Object_Binding.Register(app);
            System_Type_Binding.Register(app);
            UnityEngine_RectTransform_Binding.Register(app);
            UnityEngine_Transform_Binding.Register(app);
            UnityEngine_RenderTexture_Binding.Register(app);
            UnityEngine_UI_RawImage_Binding.Register(app);
            DG_Tweening_ShortcutExtensions46_Binding.Register(app);
            UnityEngine_RectTransformUtility_Binding.Register(app);
            DG_Tweening_TweenSettingsExtensions_Binding.Register(app);
            DG_Tweening_TweenExtensions_Binding.Register(app);
            Spine_Unity_SkeletonGraphic_Binding.Register(app);
            Spine_AnimationState_Binding.Register(app);
            System_Collections_Generic_List_1_String_Binding.Register(app);
            UnityEngine_Time_Binding.Register(app);
            System_Linq_Enumerable_Binding.Register(app);
            UnityEngine_UI_HorizontalOrVerticalLayoutGroup_Binding.Register(app);
            UnityEngine_UI_LayoutGroup_Binding.Register(app);
            UnityEngine_UI_ContentSizeFitter_Binding.Register(app);
            System_Collections_Generic_Stack_1_Image_Binding.Register(app);
            UnityEngine_U2D_SpriteAtlas_Binding.Register(app);
            UnityEngine_UI_Image_Binding.Register(app);
            UnityEngine_Behaviour_Binding.Register(app);
            UnityEngine_Rect_Binding.Register(app);
            UnityEngine_Random_Binding.Register(app);
            UnityEngine_UI_Graphic_Binding.Register(app);
            DG_Tweening_ShortcutExtensions_Binding.Register(app);
            Spine_TrackEntry_Binding.Register(app);
            UnityEngine_Mathf_Binding.Register(app);
            UnityEngine_Video_VideoPlayer_Binding.Register(app);
            System_Object_Binding.Register(app);
            UnityEngine_UI_Button_Binding.Register(app);
            UnityEngine_Events_UnityEvent_Binding.Register(app);
            UnityEngine_Screen_Binding.Register(app);
            DG_Tweening_Tween_Binding.Register(app);
            UnityEngine_UI_Slider_Binding.Register(app);
            UnityEngine_UI_Selectable_Binding.Register(app);
            UnityEngine_Events_UnityAction_Binding.Register(app);
            System_Action_1_Boolean_Binding.Register(app);
            UnityEngine_QualitySettings_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_Object_Binding_t.Register(app);
            UnityEngine_AssetBundleRequest_Binding.Register(app);
            System_Text_StringBuilder_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_SpriteAtlas_Binding.Register(app);
            System_IO_File_Binding.Register(app);
            UnityEngine_AssetBundleCreateRequest_Binding.Register(app);
            UnityEngine_WaitForEndOfFrame_Binding.Register(app);
            System_Action_1_SpriteAtlas_Binding.Register(app);
            // These generic types are closed over ILTypeInstance, which is the host-side type of
            // every script-defined object. A List or Dictionary holding script objects therefore
            // needs its own binding, separate from the ones for host element types.
            System_Collections_Generic_List_1_ILTypeInstance_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_ILTypeInstance_Binding.Register(app);
            // The Enumerator bindings sit next to their collection bindings. A script foreach over
            // the collection goes through the enumerator type's own members, not the collection's.
            System_Collections_Generic_Dictionary_2_String_ILTypeInstance_Binding_Enumerator_Binding.Register(app);
            System_Collections_Generic_KeyValuePair_2_String_ILTypeInstance_Binding.Register(app);
            System_IDisposable_Binding.Register(app);
            UnityEngine_U2D_SpriteAtlasManager_Binding.Register(app);
            DG_Tweening_DOTween_Binding.Register(app);
            UnityEngine_Color_Binding.Register(app);
            UnityEngine_Quaternion_Binding.Register(app);
            UnityEngine_Application_Binding.Register(app);
            System_Action_2_ILTypeInstance_ILTypeInstance_Binding.Register(app);
            System_Exception_Binding.Register(app);
            UnityEngine_Networking_UnityWebRequestMultimedia_Binding.Register(app);
            UnityEngine_Networking_UnityWebRequest_Binding.Register(app);
            UnityEngine_Networking_DownloadHandlerAudioClip_Binding.Register(app);
            Spine_Unity_WaitForSpineAnimationComplete_Binding.Register(app);
            Spine_Unity_WaitForSpineTrackEntryEnd_Binding.Register(app);
            Spine_Unity_WaitForSpineEvent_Binding.Register(app);
            System_ArgumentOutOfRangeException_Binding.Register(app);
            UnityEngine_EventSystems_EventTrigger_Binding.Register(app);
            System_Collections_Generic_List_1_UnityEngine_EventSystems_EventTrigger_Binding_Entry_Binding.Register(app);
            UnityEngine_EventSystems_EventTrigger_Binding_Entry_Binding.Register(app);
            UnityEngine_Events_UnityEvent_1_BaseEventData_Binding.Register(app);
            System_Activator_Binding.Register(app);
            UnityEngine_MonoBehaviour_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_Action_1_String_Binding.Register(app);
            System_Action_1_String_Binding.Register(app);
            UnityEngine_SceneManagement_SceneManager_Binding.Register(app);
            System_Collections_Generic_List_1_AudioSource_Binding.Register(app);
            System_Collections_Generic_List_1_AudioSource_Binding_Enumerator_Binding.Register(app);
            UnityEngine_AudioClip_Binding.Register(app);
            System_Collections_Generic_List_1_Coroutine_Binding.Register(app);
            System_Collections_Generic_List_1_Coroutine_Binding_Enumerator_Binding.Register(app);
            System_Collections_Generic_List_1_ILTypeInstance_Binding_Enumerator_Binding.Register(app);
            System_ArgumentNullException_Binding.Register(app);
            System_Func_1_IEnumerator_Binding.Register(app);
            System_ArgumentException_Binding.Register(app);
            System_Reflection_MemberInfo_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_Int32_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_Int32_Binding_Enumerator_Binding.Register(app);
            System_Collections_Generic_KeyValuePair_2_String_Int32_Binding.Register(app);
            System_Guid_Binding.Register(app);
            UnityEngine_CanvasGroup_Binding.Register(app);
            System_Array_Binding.Register(app);
            System_Char_Binding.Register(app);
            UnityEngine_UI_ScrollRect_Binding.Register(app);
            UnityEngine_EventSystems_PointerEventData_Binding.Register(app);
            UnityEngine_UI_Scrollbar_Binding.Register(app);
            System_Single_Binding.Register(app);
            UnityEngine_UI_Text_Binding.Register(app);
            System_String_Array_Binding.Register(app);
            Spine_AnimationStateData_Binding.Register(app);
            UnityEngine_Texture_Binding.Register(app);
            System_Collections_Generic_Dictionary_2_String_Vector2_Binding.Register(app);
            // UIPath exposes its spline through the Spline property. CatmullRomSpline is
            // registered right after so scripts can evaluate the spline it returns.
            com_selsatix_starter_UIPath_Binding.Register(app);
            com_selsatix_starter_CatmullRomSpline_Binding.Register(app);
            // Array types get their own bindings, separate from their element types.
            UnityEngine_RectTransform_Array_Binding.Register(app);
            UnityEngine_Vector2_Array_Binding.Register(app);
            UnityEngine_Vector3_Array_Binding.Register(app);
            UnityEngine_Texture2D_Binding.Register(app);
            UnityEngine_UI_LayoutRebuilder_Binding.Register(app);
            UnityEngine_UI_Toggle_Binding.Register(app);
            UnityEngine_Events_UnityEvent_1_Boolean_Binding.Register(app);
            UnityEngine_PlayerPrefs_Binding.Register(app);
            UnityEngine_Color32_Binding.Register(app);
            UnityEngine_Microphone_Binding.Register(app);
            Spine_SkeletonData_Binding.Register(app);
        }

        /// <summary>
        /// Release the CLR binding, please invoke this BEFORE ILRuntime Appdomain destroy
        /// </summary>
        public static void Shutdown(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
        }
    }
}
