/*
 * Converts between the option and drawing models and their UI view models in both directions.
 * ToViewModel builds fresh view models from the model; ReMap writes edited values back into the
 * existing model objects in place, section by section. The drawing part maps each concrete
 * MediaDrawing*Params type to one UIMediaDrawingDefaultParams, choosing the overload at run time,
 * and maps back by drawing name.
 */
using SOLVARIO.Common.Data;
using Se7enRedLines;
using Se7enRedLines.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SOLVARIO.Common;
using System.Reflection;
using System.Windows.Media;
using System.Windows;

namespace SOLVARIO.UI.Data
{
    public static class UIOptionsMapper
    {
        #region To UI mappers

        /// <summary>
        /// Each section is converted by its own ToViewModel overload below; all four model sections
        /// must be non-null.
        /// </summary>
        public static AppDataOptionsViewModel ToViewModel(this DocumentAppDataOptions options)
        {
            return new AppDataOptionsViewModel
            {
                General = options.General.ToViewModel(),
                Capturing = options.Capturing.ToViewModel(),
                Editor = options.Editor.ToViewModel(),
                Hotkeys = options.Hotkeys.ToViewModel()
            };
        }
        #region ReMap

        /// <summary>
        /// Writes into the existing entity's sections and never replaces them, so other holders of
        /// those objects see the new values.
        /// </summary>
        public static void ReMap(this AppDataOptionsViewModel fromUI, DocumentAppDataOptions toEntity)
        {
            fromUI.General.ReMap(toEntity.General);
            fromUI.Capturing.ReMap(toEntity.Capturing);
            fromUI.Hotkeys.ReMap(toEntity.Hotkeys);
            fromUI.Editor.ReMap(toEntity.Editor);
        }

        public static void ReMap(this GeneralParametersViewModel fromUI, DocumentAppDataOptionsGeneral toEntity)
        {
            toEntity.PlaySound = fromUI.PlaySound;
        }

        /// <summary>
        /// Option entries are updated through their Set calls, not replaced, so the entity keeps
        /// the same entry objects.
        /// </summary>
        public static void ReMap(this CapturingParametersViewModel fromUI, CapturingParameters toEntity)
        {
            // fromUI's option entries must be non-null; they are filled by ToViewModel.
            toEntity.EdgeOffset.Set(fromUI.EdgeOffset.IsChecked, fromUI.EdgeOffset.Value);
            toEntity.BlurEdge = fromUI.BlurEdge;
            toEntity.CaptureMouseWithKey.Set(fromUI.CaptureMouseWithKey.IsChecked, fromUI.CaptureMouseWithKey.Value1, fromUI.CaptureMouseWithKey.Value2);
            toEntity.CaptureOnMouseUpAfterTimeout.Set(fromUI.CaptureOnMouseUpAfterTimeout.IsChecked, fromUI.CaptureOnMouseUpAfterTimeout.Value);
            toEntity.HighlightCursor = fromUI.HighlightCursor;
            toEntity.HighlightCursorStyle = fromUI.HighlightCursorStyle;
            toEntity.LeftClickCaptureDelay = fromUI.LeftClickCaptureDelay;
            toEntity.RightClickCaptureDelay = fromUI.RightClickCaptureDelay;
            toEntity.CaptureMetadata.Set(fromUI.CaptureMetadata.IsChecked, fromUI.CaptureMetadata.Value);
            toEntity.MetadataIncludeWindowName = fromUI.MetadataIncludeWindowName;
            toEntity.MetadataOnlyInDescription = fromUI.MetadataOnlyInDescription;
            toEntity.SmartCapturing = fromUI.SmartCapturing;
        }

        /// <summary>
        /// Rebuilds the hotkey collection from scratch: clear first, then add one pair per row,
        /// keyed by the row's Type.
        /// </summary>
        public static void ReMap(this HotkeyParametersViewModel fromUI, HotkeyParameters toEntity)
        {
            // Clearing first means rows removed in the UI also disappear from the entity.
            toEntity.Hotkeys.Clear();
            foreach (KeyValuePair<PdHotkeyType, HotkeyInfo> pair in fromUI.Hotkeys.Select(h => h.ToModel()))
            {
                toEntity.Hotkeys.Add(pair.Key, pair.Value);
            }
        }

        public static void ReMap(this EditorParametersViewModel fromUI, EditorParameters toEntity)
        {
            toEntity.TitleFontSize = fromUI.TitleFontSize;
            toEntity.DescriptionFontSize = fromUI.DescriptionFontSize;
        }

        #endregion

        public static GeneralParametersViewModel ToViewModel(this DocumentAppDataOptionsGeneral @params)
        {
            return new GeneralParametersViewModel(@params.PlaySound);
        }

        /// <summary>
        /// Option entries are wrapped in new OptionEntryViewModel objects, which copy the current
        /// values; plain fields are copied directly.
        /// </summary>
        public static CapturingParametersViewModel ToViewModel(this CapturingParameters @params)
        {
            return new CapturingParametersViewModel
            {
                EdgeOffset = new OptionEntryViewModel<int>(@params.EdgeOffset),
                BlurEdge = @params.BlurEdge,
                CaptureMouseWithKey = new OptionEntryViewModel<CaptureMouseModifierType, Key>(@params.CaptureMouseWithKey),
                CaptureOnMouseUpAfterTimeout = new OptionEntryViewModel<TimeSpan>(@params.CaptureOnMouseUpAfterTimeout),
                HighlightCursor = @params.HighlightCursor,
                HighlightCursorStyle = @params.HighlightCursorStyle,
                LeftClickCaptureDelay = @params.LeftClickCaptureDelay,
                RightClickCaptureDelay = @params.RightClickCaptureDelay,
                CaptureMetadata = new OptionEntryViewModel<string>(@params.CaptureMetadata),
                MetadataOnlyInDescription = @params.MetadataOnlyInDescription,
                MetadataIncludeWindowName = @params.MetadataIncludeWindowName,
                SmartCapturing = @params.SmartCapturing                
            };
        }

        /// <summary>
        /// Makes one HotkeyInfoViewModel for each key/value pair in the model's hotkey collection,
        /// in that collection's enumeration order.
        /// </summary>
        public static HotkeyParametersViewModel ToViewModel(this HotkeyParameters @params)
        {
            var vm = new HotkeyParametersViewModel();
            vm.Hotkeys.AddRange(@params.Hotkeys.Select(h => h.ToViewModel()));
            return vm;
        }

        public static HotkeyInfoViewModel ToViewModel(this KeyValuePair<PdHotkeyType, HotkeyInfo> hotkey)
        {
            return new HotkeyInfoViewModel(hotkey.Key, hotkey.Value.Name, hotkey.Value.KeyGesture, hotkey.Value.Status);
        }

        /// <summary>
        /// Only Name and Gesture go into the new HotkeyInfo; Status and IsEditing are not passed.
        /// </summary>
        public static KeyValuePair<PdHotkeyType, HotkeyInfo> ToModel(this HotkeyInfoViewModel hotkey)
        {
            return new KeyValuePair<PdHotkeyType, HotkeyInfo>(hotkey.Type, new HotkeyInfo(hotkey.Name, hotkey.Gesture));
        }

        public static EditorParametersViewModel ToViewModel(this EditorParameters @params)
        {
            return new EditorParametersViewModel(@params.TitleFontSize, @params.DescriptionFontSize);
        }

        #endregion

        #region Media drawing Params

        /// <summary>
        /// Dispatches on the runtime type: it looks up a public static ToUIMedia overload whose
        /// parameter fits that type and calls it. For example, a MediaDrawingLineParams passed as
        /// MediaDrawingParams reaches the MediaDrawingLineParams overload.
        /// </summary>
        public static UIMediaDrawingDefaultParams ToUIMedia(this MediaDrawingParams @params)
        {
            // GetMethod matches by parameter type, so every new params type needs its own public
            // static overload here.
            var mi = typeof(UIOptionsMapper).GetMethod("ToUIMedia", new[] { @params.GetType() });
            if(mi != null)
            {
                // NOTE! didn't find a simple way to cast dynamicly with generics so used reflection.
                return (UIMediaDrawingDefaultParams)mi.Invoke(null, new object[] { @params });
            }

            // Reached only when no overload matches; exceptions thrown inside an invoked overload
            // arrive wrapped in TargetInvocationException.
            throw new NotSupportedException("Unsupported @params type " + @params.GetType());
        }

        /// <summary>
        /// Shapes get font, fill, stroke and shadow but never an arrow.
        /// </summary>
        public static UIMediaDrawingDefaultParams ToUIMedia(this MediaDrawingShapeParams @params)
        {
            return new UIMediaDrawingDefaultParams(
                UIMediaTransformer.ToUIMedia(@params.Font),
                UIMediaTransformer.ToUIMedia(@params.Fill),
                UIMediaTransformer.ToUIMedia(@params.Stroke),
                @params.StrokeThickness,
                UIMediaTransformer.ToUIMedia(@params.StrokeDash),
                UIMediaTransformer.ToUIMedia(@params.EffectShadow),
                UIMediaArrowType.None);
        }

        public static UIMediaDrawingDefaultParams ToUIMedia(this MediaDrawingRectangleParams @params)
        {
            return new UIMediaDrawingDefaultParams(
                UIMediaTransformer.ToUIMedia(@params.Font),
                UIMediaTransformer.ToUIMedia(@params.Fill),
                UIMediaTransformer.ToUIMedia(@params.Stroke),
                @params.StrokeThickness,
                UIMediaTransformer.ToUIMedia(@params.StrokeDash),
                UIMediaTransformer.ToUIMedia(@params.EffectShadow),
                UIMediaArrowType.None);
        }

        /// <summary>
        /// Blur keeps only the font; all other properties stay at their defaults.
        /// </summary>
        public static UIMediaDrawingDefaultParams ToUIMedia(this MediaDrawingBlurParams @params)
        {
            return new UIMediaDrawingDefaultParams(UIMediaTransformer.ToUIMedia(@params.Font));
        }

        /// <summary>
        /// Lines have no font and a transparent fill; this is the only mapping that carries an
        /// arrow style.
        /// </summary>
        public static UIMediaDrawingDefaultParams ToUIMedia(this MediaDrawingLineParams @params)
        {
            return new UIMediaDrawingDefaultParams(
                null,
                Colors.Transparent,
                UIMediaTransformer.ToUIMedia(@params.Stroke),
                @params.StrokeThickness,
                UIMediaTransformer.ToUIMedia(@params.StrokeDash),
                UIMediaTransformer.ToUIMedia(@params.EffectShadow),
                UIMediaTransformer.ToUIMedia(@params.ArrowStyle));
        }
        /// <summary>
        /// Same as the line mapping but with no arrow.
        /// </summary>
        public static UIMediaDrawingDefaultParams ToUIMedia(this MediaDrawingPolylineParams @params)
        {
            return new UIMediaDrawingDefaultParams(
                null,
                Colors.Transparent,
                UIMediaTransformer.ToUIMedia(@params.Stroke),
                @params.StrokeThickness,
                UIMediaTransformer.ToUIMedia(@params.StrokeDash),
                UIMediaTransformer.ToUIMedia(@params.EffectShadow),
                UIMediaArrowType.None);
        }

        public static UIMediaDrawingDefaultParams ToUIMedia(this MediaDrawingSequenceParams @params)
        {
            return new UIMediaDrawingDefaultParams(
                null,
                Colors.Transparent,
                UIMediaTransformer.ToUIMedia(@params.Stroke),
                @params.StrokeThickness,
                UIMediaTransformer.ToUIMedia(@params.StrokeDash),
                UIMediaTransformer.ToUIMedia(@params.EffectShadow),
                UIMediaArrowType.None);
        }

        /// <summary>
        /// Maps back by drawing name, case-sensitive and exact; for example "arrow" and "line" both
        /// give MediaDrawingLineParams, while "Line" or an unknown name gives null.
        /// </summary>
        public static MediaDrawingParams ToMedia(this UIMediaDrawingDefaultParams @params, string drawingName)
        {
            switch(drawingName)
            {
                // Only the properties each target type takes are passed; font and fill are dropped
                // for lines.
                case "line":
                case "arrow":
                    return new MediaDrawingLineParams(UIMediaTransformer.ToMedia(@params.ArrowType), UIMediaTransformer.ToMedia(@params.Stroke), @params.StrokeThickness, UIMediaTransformer.ToMedia(@params.StrokeDash), UIMediaTransformer.ToMedia(@params.EffectShadow));
                case "shape":
                case "highlight":
                case "text":
                    return new MediaDrawingShapeParams(UIMediaTransformer.ToMedia(@params.Font), UIMediaTransformer.ToMedia(@params.Fill), UIMediaTransformer.ToMedia(@params.Stroke), @params.StrokeThickness, UIMediaTransformer.ToMedia(@params.StrokeDash), UIMediaTransformer.ToMedia(@params.EffectShadow));
                case "sequence":
                    return new MediaDrawingSequenceParams(UIMediaTransformer.ToMedia(@params.Stroke), @params.StrokeThickness, UIMediaTransformer.ToMedia(@params.StrokeDash), UIMediaTransformer.ToMedia(@params.EffectShadow));
                case "blur":
                    return new MediaDrawingBlurParams(UIMediaTransformer.ToMedia(@params.Font));
            }

            // Callers must handle null for names not listed above.
            return null;
        }

        #endregion
    }
}
