#pragma warning disable 1591
#pragma warning disable 1998
#pragma warning disable 1937

namespace Obrotro.EngineUI.App
{
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Obrotro_EngineUI_AppVtableClasses.Obrotro_EngineUI_App_DisplayIdControlWinRTTypeDetails))]
    internal sealed partial class ToolbarControl : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.Obrotro_EngineUI_AppVtableClasses.Obrotro_EngineUI_App_ReconnectPage_ReconnectPage_obj1_BindingsWinRTTypeDetails))]
        private partial class ToolbarControl_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IToolbarControl_Bindings
        {
            // Update methods for each path node used in binding steps.
            private void Update_M_ConvertOrientationToScrollViewImageHeight_544563871(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertOrientationToScrollViewImageHeight_544563871"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertOrientationToScrollViewImageHeight_544563871);
                    this.PendingFunctionBindings["M_ConvertOrientationToScrollViewImageHeight_544563871"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertOrientationToScrollViewImageHeight_544563871);
                } 
            }
            private void Update_M_ConvertOrientationToScrollViewUriSourceRight_544563871(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertOrientationToScrollViewUriSourceRight_544563871"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertOrientationToScrollViewUriSourceRight_544563871);
                } 
            }
            private void Update__toolbar_PinToolbarVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj25, obj);
                } 
            }
            private void Update__toolbar_PinToolbarClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj25, obj, null);
                } 
            }
            private void Update__toolbar_HideToolbarVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj26, obj);
                } 
            }
            private void Update__toolbar_HideToolbarClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj26, obj, null);
                } 
            }
            private void Update__toolbar_SwitchDesktopsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj27, obj);
                } 
            }
            private void Update__toolbar_CtrlAltDelVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj28, obj);
                } 
            }
            private void Update__toolbar_CtrlAltDelClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj28, obj, null);
                } 
            }
            private void Update__toolbar_ShortcutsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj29, obj);
                } 
            }
            private void Update__toolbar_ShortcutsClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj29, obj, null);
                } 
            }
            private void Update__toolbar_KeyboardVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj30, obj);
                } 
            }
            private void Update__toolbar_KeyboardClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj30, obj, null);
                } 
            }
            private void Update__toolbar_DevicesVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj31, obj);
                } 
            }
            private void Update__toolbar_DevicesClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj31, obj, null);
                } 
            }
            private void Update__toolbar_PreferencesVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj32, obj);
                } 
            }
            private void Update__toolbar_PreferencesClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj32, obj, null);
                } 
            }
            private void Update__toolbar_ConnectionStrengthIndicatorVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj33, obj);
                } 
            }
            private void Update__toolbar_ConnectionStrengthClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj33, obj, null);
                } 
            }
            private void Update__toolbar_MultiMonitorVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj34, obj);
                } 
            }
            private void Update__toolbar_MultiMonitorClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj34, obj, null);
                } 
            }
            private void Update__Button_MultiMonitor(global::Microsoft.UI.Xaml.Controls.DropDownButton obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(obj35, obj, null);
                } 
            }
            private void Update__toolbar_MultiMonitorTeachingTipVisible(bool obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_IsOpen(obj35, obj);
                } 
            }
            private void Update__toolbar_DockPosition(global::Microsoft.UI.Xaml.Automation.DockPosition obj, int phase)
            {
                 
                this.Update_M_ConvertDockPositionToFlyoutPosition_1966114839(phase);
                this.Update_M_ConvertDockPositionToTooltipPlacement_1966114839(phase);
                this.Update_M_ConvertDockPositionToGripbarWidth_1966114839(phase);
                this.Update_M_ConvertDockPositionToGripbarHeight_1966114839(phase);
                this.Update_M_ConvertDockPositionToGripbarUriSource_2074956294(phase);
            }
            private void Update_M_ConvertDockPositionToFlyoutPosition_1966114839(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertDockPositionToFlyoutPosition_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToFlyoutPosition_1966114839);
                    this.PendingFunctionBindings["M_ConvertDockPositionToFlyoutPosition_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToFlyoutPosition_1966114839);
                    this.PendingFunctionBindings["M_ConvertDockPositionToFlyoutPosition_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToFlyoutPosition_1966114839);
                    this.PendingFunctionBindings["M_ConvertDockPositionToFlyoutPosition_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToFlyoutPosition_1966114839);
                    this.PendingFunctionBindings["M_ConvertDockPositionToFlyoutPosition_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToFlyoutPosition_1966114839);
                } 
            }
            private void Update__toolbar_MultiMonitorExtendToAllDisplaysChecked(bool obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_RadioMenuFlyoutItem_IsChecked(obj38, obj);
                } 
            }
            private void Update__toolbar_MultiMonitorExtendToAllDisplaysClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj38, obj, null);
                } 
            }
            private void Update__toolbar_MultiMonitorCustomLayoutChecked(bool obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_RadioMenuFlyoutItem_IsChecked(obj39, obj);
                } 
            }
            private void Update__toolbar_MultiMonitorCustomLayoutClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj39, obj, null);
                } 
            }
            private void Update__toolbar_MultiMonitorFullscreenChecked(bool obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_RadioMenuFlyoutItem_IsChecked(obj40, obj);
                } 
            }
            private void Update__toolbar_MultiMonitorFullscreenEnabled(bool obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj40, obj);
                } 
            }
            private void Update__toolbar_MultiMonitorFullscreenClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj40, obj, null);
                } 
            }
            private void Update__session_ConnectionStrengthIndicator(global::Obrotro.EngineUI.App.ConnectionStrengthIndicatorViewModel obj, int phase)
            {
                 
                this.bindingsTracking.UpdateChildListeners__session_ConnectionStrengthIndicator(obj);
                if(obj != null)
                {
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update__session_ConnectionStrengthIndicator_Status(obj.Status, phase);
                    }
                }
            }
            private void Update__session_ConnectionStrengthIndicator_Status(global::Obrotro.CCM.ClientLibrary.CCM_ConnectionStrengthScore obj, int phase)
            {
                 
                this.Update_M_ConvertCsiStatusToUriSource_3097379099(phase);
            }
            private void Update_M_ConvertCsiStatusToUriSource_3097379099(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertCsiStatusToUriSource_3097379099"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertCsiStatusToUriSource_3097379099);
                } 
            }
            private void Update__toolbar_ShortcutStartVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj51, obj);
                } 
            }
            private void Update__toolbar_ShortcutStartClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj51, obj, null);
                } 
            }
            private void Update__toolbar_ShortcutSwitchAppsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj52, obj);
                } 
            }
            private void Update__toolbar_ShortcutSwitchAppsClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj52, obj, null);
                } 
            }
            private void Update_M_ConvertOrientationToScrollViewUriSourceLeft_544563871(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertOrientationToScrollViewUriSourceLeft_544563871"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertOrientationToScrollViewUriSourceLeft_544563871);
                } 
            }
            private void Update__toolbar_GripbarClickedCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    ToolbarControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj60, obj, null);
                } 
            }
            private void Update_M_ConvertDockPositionToTooltipPlacement_1966114839(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertDockPositionToTooltipPlacement_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToTooltipPlacement_1966114839);
                } 
            }
            private void Update_M_ConvertDockPositionToGripbarWidth_1966114839(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertDockPositionToGripbarWidth_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToGripbarWidth_1966114839);
                } 
            }
            private void Update_M_ConvertDockPositionToGripbarHeight_1966114839(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertDockPositionToGripbarHeight_1966114839"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToGripbarHeight_1966114839);
                } 
            }
            private void Update__Button_Gripbar(global::Microsoft.UI.Xaml.Controls.Button obj, int phase)
            {
                 
                this.bindingsTracking.UpdateChildListeners__Button_Gripbar(obj);
                if(obj != null)
                {
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        this.Update__Button_Gripbar_IsPointerOver(obj.IsPointerOver, phase);
                    }
                }
            }
            private void Update__Button_Gripbar_IsPointerOver(bool obj, int phase)
            {
                 
                this.Update_M_ConvertDockPositionToGripbarUriSource_2074956294(phase);
            }
            private void Update_M_ConvertDockPositionToGripbarUriSource_2074956294(int phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.PendingFunctionBindings["M_ConvertDockPositionToGripbarUriSource_2074956294"] =  
                        new InvokeFunctionDelegate(Invoke_M_ConvertDockPositionToGripbarUriSource_2074956294);
                } 
            }

            private void UpdateTwoWay_35_IsOpen()
            {
                if (this.initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot._toolbar != null)
                        {
                            dataRoot._toolbar.MultiMonitorTeachingTipVisible = obj35.IsOpen;
                        }
                    }
                }
            }
            private void UpdateTwoWay_38_IsChecked()
            {
                if (this.initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot._toolbar != null)
                        {
                            dataRoot._toolbar.MultiMonitorExtendToAllDisplaysChecked = obj38.IsChecked;
                        }
                    }
                }
            }
            private void UpdateTwoWay_39_IsChecked()
            {
                if (this.initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot._toolbar != null)
                        {
                            dataRoot._toolbar.MultiMonitorCustomLayoutChecked = obj39.IsChecked;
                        }
                    }
                }
            }
            private void UpdateTwoWay_40_IsChecked()
            {
                if (this.initialized)
                {
                    if (dataRoot != null)
                    {
                        if (dataRoot._toolbar != null)
                        {
                            dataRoot._toolbar.MultiMonitorFullscreenChecked = obj40.IsChecked;
                        }
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private partial class ToolbarControl_obj1_BindingsTracking
            {
                private global::System.WeakReference<ToolbarControl_obj1_Bindings> weakRefToBindingObj; 

            
                private global::Obrotro.EngineUI.App.ToolbarViewModel cache__toolbar = null;
                private global::Obrotro.EngineUI.App.SessionViewModel cache__session = null;
                private global::Obrotro.EngineUI.App.ConnectionStrengthIndicatorViewModel cache__session_ConnectionStrengthIndicator = null;
                private global::Microsoft.UI.Xaml.Controls.Button cache__Button_Gripbar = null;
                private long tokenDPC__Button_Gripbar_IsPointerOver = 0;


                
                public ToolbarControl_obj1_BindingsTracking(ToolbarControl_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<ToolbarControl_obj1_Bindings>(obj);
                }

                public ToolbarControl_obj1_Bindings TryGetBindingObject()
                {
                    ToolbarControl_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners__toolbar(null);
                    UpdateChildListeners__session(null);
                    UpdateChildListeners__session_ConnectionStrengthIndicator(null);
                    UpdateChildListeners__Button_Gripbar(null);
                }
            }
        }
    }
}
