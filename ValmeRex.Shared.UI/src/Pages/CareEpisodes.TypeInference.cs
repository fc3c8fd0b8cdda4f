// The type-inference helpers of the Razor compiler that CareEpisodes.cs (compiled markup,
// no .razor file) calls. The compiler generates them only for .razor files, so they are written
// here: each opens the Mud component for its value type and sets the parameters in call order.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace __Blazor.ValmeRex.Shared.UI.Pages.CareEpisodes
{
    /// <summary>
    /// Helpers of the same shape for this page, kept in their own namespace so the method names can
    /// repeat those of other pages without clashing. Opening each component through a generic
    /// method is what lets T be inferred from the Value argument.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Required text field that takes focus; RequiredError is the text shown when it is left
        /// empty.
        /// </summary>
        public static void CreateMudTextField_0<T>(RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, Variant __arg1, int __seq2, string __arg2, int __seq3, bool __arg3, int __seq4, string __arg4, int __seq5, T __arg5, int __seq6, EventCallback<T> __arg6)
        {
            __builder.OpenComponent<MudTextField<T>>(seq);
            __builder.AddComponentParameter(__seq0, "AutoFocus", __arg0);
            __builder.AddComponentParameter(__seq1, "Variant", __arg1);
            __builder.AddComponentParameter(__seq2, "Label", __arg2);
            __builder.AddComponentParameter(__seq3, "Required", __arg3);
            __builder.AddComponentParameter(__seq4, "RequiredError", __arg4);
            __builder.AddComponentParameter(__seq5, "Value", __arg5);
            __builder.AddComponentParameter(__seq6, "ValueChanged", __arg6);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Select with options from ChildContent; it passes no Clearable parameter, so the
        /// component default applies, and each option must carry a value of type T.
        /// </summary>
        public static void CreateMudSelect_1<T>(RenderTreeBuilder __builder, int seq, int __seq0, Variant __arg0, int __seq1, string __arg1, int __seq2, T __arg2, int __seq3, EventCallback<T> __arg3, int __seq4, RenderFragment __arg4)
        {
            __builder.OpenComponent<MudSelect<T>>(seq);
            __builder.AddComponentParameter(__seq0, "Variant", __arg0);
            __builder.AddComponentParameter(__seq1, "Label", __arg1);
            __builder.AddComponentParameter(__seq2, "Value", __arg2);
            __builder.AddComponentParameter(__seq3, "ValueChanged", __arg3);
            __builder.AddComponentParameter(__seq4, "ChildContent", __arg4);
            __builder.CloseComponent();
        }

        /// <summary>
        /// One option; Value is delivered to the select when picked and ChildContent is its visible
        /// text.
        /// </summary>
        public static void CreateMudSelectItem_2<T>(RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, RenderFragment __arg1)
        {
            __builder.OpenComponent<MudSelectItem<T>>(seq);
            __builder.AddComponentParameter(__seq0, "Value", __arg0);
            __builder.AddComponentParameter(__seq1, "ChildContent", __arg1);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Numeric field with a display format and a lower bound; Min and Value share T, so both
        /// must be the same numeric type.
        /// </summary>
        public static void CreateMudNumericField_3<T>(RenderTreeBuilder __builder, int seq, int __seq0, Variant __arg0, int __seq1, string __arg1, int __seq2, string __arg2, int __seq3, T __arg3, int __seq4, T __arg4, int __seq5, EventCallback<T> __arg5)
        {
            __builder.OpenComponent<MudNumericField<T>>(seq);
            __builder.AddComponentParameter(__seq0, "Variant", __arg0);
            __builder.AddComponentParameter(__seq1, "Label", __arg1);
            __builder.AddComponentParameter(__seq2, "Format", __arg2);
            __builder.AddComponentParameter(__seq3, "Min", __arg3);
            __builder.AddComponentParameter(__seq4, "Value", __arg4);
            __builder.AddComponentParameter(__seq5, "ValueChanged", __arg5);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Text field with only variant, label and value binding; the sequence numbers passed for
        /// it must stay the same between renders for frames to be matched.
        /// </summary>
        public static void CreateMudTextField_4<T>(RenderTreeBuilder __builder, int seq, int __seq0, Variant __arg0, int __seq1, string __arg1, int __seq2, T __arg2, int __seq3, EventCallback<T> __arg3)
        {
            __builder.OpenComponent<MudTextField<T>>(seq);
            __builder.AddComponentParameter(__seq0, "Variant", __arg0);
            __builder.AddComponentParameter(__seq1, "Label", __arg1);
            __builder.AddComponentParameter(__seq2, "Value", __arg2);
            __builder.AddComponentParameter(__seq3, "ValueChanged", __arg3);
            __builder.CloseComponent();
        }
    }
}
