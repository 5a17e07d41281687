namespace CalroVex.CommonComponents.FormHelper.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("CalroVex.CommonComponents.FormHelper.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string CheckBoxCheckedFail {
            get {
                return ResourceManager.GetString("CheckBoxCheckedFail", resourceCulture);
            }
        }

        internal static string ControlGuidNotFoundMessage {
            get {
                return ResourceManager.GetString("ControlGuidNotFoundMessage", resourceCulture);
            }
        }
        
        internal static string ControlIndexOutOfRangeMessage {
            get {
                return ResourceManager.GetString("ControlIndexOutOfRangeMessage", resourceCulture);
            }
        }
        
        internal static string ControlInvalidIndexForRadioButtonMessage {
            get {
                return ResourceManager.GetString("ControlInvalidIndexForRadioButtonMessage", resourceCulture);
            }
        }
        
        internal static string ControlInvalidNumber {
            get {
                return ResourceManager.GetString("ControlInvalidNumber", resourceCulture);
            }
        }
        
        internal static string ControlInvalidUnits {
            get {
                return ResourceManager.GetString("ControlInvalidUnits", resourceCulture);
            }
        }
        
        internal static string ControlKeyPressFail {
            get {
                return ResourceManager.GetString("ControlKeyPressFail", resourceCulture);
            }
        }
        
        internal static string ControlLostFocusFail {
            get {
                return ResourceManager.GetString("ControlLostFocusFail", resourceCulture);
            }
        }

        internal static string ControlMustBeNumericMessage {
            get {
                return ResourceManager.GetString("ControlMustBeNumericMessage", resourceCulture);
            }
        }
        
        internal static string ControlNameShortMessage {
            get {
                return ResourceManager.GetString("ControlNameShortMessage", resourceCulture);
            }
        }
        
        internal static string ControlNoVariableDefinedMessage {
            get {
                return ResourceManager.GetString("ControlNoVariableDefinedMessage", resourceCulture);
            }
        }
        
        internal static string ControlScalarNotFoundMessage {
            get {
                return ResourceManager.GetString("ControlScalarNotFoundMessage", resourceCulture);
            }
        }
        
        internal static string ControlTextChangedFail {
            get {
                return ResourceManager.GetString("ControlTextChangedFail", resourceCulture);
            }
        }
        
        internal static string ControlToDataFail {
            get {
                return ResourceManager.GetString("ControlToDataFail", resourceCulture);
            }
        }
        
        internal static string ControlToolTipOpeningFail {
            get {
                return ResourceManager.GetString("ControlToolTipOpeningFail", resourceCulture);
            }
        }

        internal static string ControlWrongVariableTypeMessage {
            get {
                return ResourceManager.GetString("ControlWrongVariableTypeMessage", resourceCulture);
            }
        }
        
        internal static string DataToControlFail {
            get {
                return ResourceManager.GetString("DataToControlFail", resourceCulture);
            }
        }
        
        internal static string EmptyRowPrompt {
            get {
                return ResourceManager.GetString("EmptyRowPrompt", resourceCulture);
            }
        }
        
        internal static string EquationEditFocusLostFail {
            get {
                return ResourceManager.GetString("EquationEditFocusLostFail", resourceCulture);
            }
        }
        
        internal static string FailedToCreateScalarText {
            get {
                return ResourceManager.GetString("FailedToCreateScalarText", resourceCulture);
            }
        }
        
        internal static string FailedToCreateScalarTitle {
            get {
                return ResourceManager.GetString("FailedToCreateScalarTitle", resourceCulture);
            }
        }
        
        internal static string FileCreepLoadDialogFilter {
            get {
                return ResourceManager.GetString("FileCreepLoadDialogFilter", resourceCulture);
            }
        }

        internal static string GetToolTipFail {
            get {
                return ResourceManager.GetString("GetToolTipFail", resourceCulture);
            }
        }
        
        internal static string GridEditCellChangedFail {
            get {
                return ResourceManager.GetString("GridEditCellChangedFail", resourceCulture);
            }
        }
        
        internal static string GridEditGridSizeChangedFail {
            get {
                return ResourceManager.GetString("GridEditGridSizeChangedFail", resourceCulture);
            }
        }
        
        internal static string InitializeControlFail {
            get {
                return ResourceManager.GetString("InitializeControlFail", resourceCulture);
            }
        }
        
        internal static string InitializeControlFailUser {
            get {
                return ResourceManager.GetString("InitializeControlFailUser", resourceCulture);
            }
        }
        
        internal static string MenuItemClickFail {
            get {
                return ResourceManager.GetString("MenuItemClickFail", resourceCulture);
            }
        }
        
        internal static string NoValue {
            get {
                return ResourceManager.GetString("NoValue", resourceCulture);
            }
        }
        
        internal static string NumericValue {
            get {
                return ResourceManager.GetString("NumericValue", resourceCulture);
            }
        }
        
        internal static string OnIdleTickFail {
            get {
                return ResourceManager.GetString("OnIdleTickFail", resourceCulture);
            }
        }
        
        internal static string PathLookupButtonClickFail {
            get {
                return ResourceManager.GetString("PathLookupButtonClickFail", resourceCulture);
            }
        }
        
        internal static string RadioButtonCheckedFail {
            get {
                return ResourceManager.GetString("RadioButtonCheckedFail", resourceCulture);
            }
        }
        
        internal static string ResultsLogUserScalarDelete {
            get {
                return ResourceManager.GetString("ResultsLogUserScalarDelete", resourceCulture);
            }
        }

        internal static string ResultsLogUserScalarDeleteAll {
            get {
                return ResourceManager.GetString("ResultsLogUserScalarDeleteAll", resourceCulture);
            }
        }

        internal static string ResultsLogUserScalarLoad {
            get {
                return ResourceManager.GetString("ResultsLogUserScalarLoad", resourceCulture);
            }
        }
        
        internal static string ResultsScalarListView_Add__Name {
            get {
                return ResourceManager.GetString("ResultsScalarListView_Add__Name", resourceCulture);
            }
        }
        
        internal static string ResultsScalarListView_Add__Units {
            get {
                return ResourceManager.GetString("ResultsScalarListView_Add__Units", resourceCulture);
            }
        }
        
        internal static string ScalarAlreadyExists {
            get {
                return ResourceManager.GetString("ScalarAlreadyExists", resourceCulture);
            }
        }
        
        internal static string ScalarChangedFail {
            get {
                return ResourceManager.GetString("ScalarChangedFail", resourceCulture);
            }
        }

        internal static string ScalarFormHelperEnterValueInRange {
            get {
                return ResourceManager.GetString("ScalarFormHelperEnterValueInRange", resourceCulture);
            }
        }
        
        internal static string ScalarListNameTitle {
            get {
                return ResourceManager.GetString("ScalarListNameTitle", resourceCulture);
            }
        }
        
        internal static string ScalarListUnitsTitle {
            get {
                return ResourceManager.GetString("ScalarListUnitsTitle", resourceCulture);
            }
        }
        
        internal static string ScalarListValueTitle {
            get {
                return ResourceManager.GetString("ScalarListValueTitle", resourceCulture);
            }
        }
        
        internal static string ScalarListView_ThreadSafeFillScalarList_Main {
            get {
                return ResourceManager.GetString("ScalarListView_ThreadSafeFillScalarList_Main", resourceCulture);
            }
        }

        internal static string ScalarListView_ThreadSafeFillScalarList_ResultsZone {
            get {
                return ResourceManager.GetString("ScalarListView_ThreadSafeFillScalarList_ResultsZone", resourceCulture);
            }
        }
        
        internal static string ScalarListView_ThreadSafeFillScalarList_SampleScalars {
            get {
                return ResourceManager.GetString("ScalarListView_ThreadSafeFillScalarList_SampleScalars", resourceCulture);
            }
        }
        
        internal static string ScalarListView_ThreadSafeFillScalarList_SampleUserScalars {
            get {
                return ResourceManager.GetString("ScalarListView_ThreadSafeFillScalarList_SampleUserScalars", resourceCulture);
            }
        }
        
        internal static string ScalarListView_ThreadSafeFillScalarList_User {
            get {
                return ResourceManager.GetString("ScalarListView_ThreadSafeFillScalarList_User", resourceCulture);
            }
        }
        
        internal static string ScalarsFilter {
            get {
                return ResourceManager.GetString("ScalarsFilter", resourceCulture);
            }
        }
        
        internal static string SelectorSelectionChangedFail {
            get {
                return ResourceManager.GetString("SelectorSelectionChangedFail", resourceCulture);
            }
        }
        
        internal static string SelectScalarsMenuItem {
            get {
                return ResourceManager.GetString("SelectScalarsMenuItem", resourceCulture);
            }
        }
        
        internal static string SliderValueChangedFail {
            get {
                return ResourceManager.GetString("SliderValueChangedFail", resourceCulture);
            }
        }
        
        internal static string TextBoxKeyUpFail {
            get {
                return ResourceManager.GetString("TextBoxKeyUpFail", resourceCulture);
            }
        }
        
        internal static string TextFileLoadButtonClickFail {
            get {
                return ResourceManager.GetString("TextFileLoadButtonClickFail", resourceCulture);
            }
        }
        
        internal static string UpdateControlFail {
            get {
                return ResourceManager.GetString("UpdateControlFail", resourceCulture);
            }
        }
        
        internal static string UpDownValueChangedFail {
            get {
                return ResourceManager.GetString("UpDownValueChangedFail", resourceCulture);
            }
        }
        
        internal static string UserScalarsLoadFail {
            get {
                return ResourceManager.GetString("UserScalarsLoadFail", resourceCulture);
            }
        }
        
        internal static string UserScalarsSaveFail {
            get {
                return ResourceManager.GetString("UserScalarsSaveFail", resourceCulture);
            }
        }
        
        internal static string WinFormScalarFormControlHelper_InitializeControl_Unknown {
            get {
                return ResourceManager.GetString("WinFormScalarFormControlHelper_InitializeControl_Unknown", resourceCulture);
            }
        }
        
        internal static string WinFormScalarFormControlHelper_InitializeControls_No_forms_found_on_panel {
            get {
                return ResourceManager.GetString("WinFormScalarFormControlHelper_InitializeControls_No_forms_found_on_panel", resourceCulture);
            }
        }

        internal static string YesValue {
            get {
                return ResourceManager.GetString("YesValue", resourceCulture);
            }
        }
    }
}
