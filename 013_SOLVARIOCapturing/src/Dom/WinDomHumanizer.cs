/*
 * Turns recorded click targets into localized sentences for a captured document. Each WinDom
 * snapshot is matched to the resource texts for its type, chosen by the mouse button used. The
 * {name}, {type} and {window} placeholders are then filled from the snapshot and its ClosestRoot.
 * LocalizeScreenshotActions applies this to each action of a screenshot and joins the results, but
 * only while the capture-metadata option is on.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Localization;
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomHumanizer
    {
        /// <summary>
        /// Returns empty when metadata capture is off, when there are no actions, or when anything
        /// throws (logged as a warning). A single action yields its sentence unchanged. Several
        /// actions are numbered one per line, so two give "1. first" and "2. second", each ending
        /// in a line break. Actions whose sentence is empty still take a number.
        /// </summary>
        public static string LocalizeScreenshotActions(
            System.Collections.Generic.IEnumerable<ScreenshotAction> actions,
            DocumentAppDataOptions options, RecordingResource gRes)
        {
            try
            {
                if (!options.Capturing.CaptureMetadata.IsChecked)
                {
                    return string.Empty;
                }

                string[] metadata = actions.Select(s => LocalizeRecordingMetadata(s.CursorInfo, s.Target, options, gRes)).ToArray();

                if (metadata.Length == 0)
                {
                    return string.Empty;
                }
                else if (metadata.Length == 1)
                {
                    return metadata[0];
                }

                var sb = new StringBuilder();
                for (int i = 0; i < metadata.Length; i++)
                {
                    sb.AppendLine(string.Format("{0}. {1}", i + 1, metadata[i]));
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                Common.PDLog.Warn(ex);
                return string.Empty;
            }
        }

        public static string LocalizeRecordingMetadata(CursorInfo cursorInfo,
            WinDomElement metadata, DocumentAppDataOptions options, RecordingResource gRes)
        {
            try
            {
                if (metadata == null)
                {
                    return string.Empty;
                }

                if (string.IsNullOrWhiteSpace(metadata.Name))
                {
                    return string.Empty;
                }

                // A missing CursorInfo maps to value 0, which in System.Windows.Input.MouseButton
                // is Left.
                var mouseButton = (MouseButton)(cursorInfo != null ? (int)cursorInfo.ChangedButton : 0);

                // The Unknown text stays as the result for types with no branch below, and for
                // combo box or list types whose resource is null.
                string result = gRes.Unknown.GetByMouseButton(mouseButton);

                string inWindow = string.Empty;
                if (gRes.InWindow != null)
                    inWindow = gRes.InWindow.Text;

                if (metadata is WinDomCheckbox)
                {
                    var checkbox = (WinDomCheckbox)metadata;

                    RecordingCheckboxAction.ClickAction action = gRes.Checkbox.GetByMouseButton(mouseButton);
                    // Three-state checkbox: true picks Checked, null picks Intermidiate, and false
                    // picks Unchecked.
                    result = (checkbox.Checked == true ? action.Checked : checkbox.Checked == null ? action.Intermidiate : action.Unchecked);
                }
                else if (metadata is WinDomRadioButton)
                {
                    var checkbox = (WinDomRadioButton)metadata;

                    RecordingRadioButtonAction.ClickAction action = gRes.RadioButton.GetByMouseButton(mouseButton);
                    // A radio button always gets the Checked text, whatever its current state.
                    result = action.Checked;
                }
                else if (metadata is WinDomHyperlink)
                {
                    var hyperlink = (WinDomHyperlink)metadata;

                    result = gRes.Hyperlink.GetByMouseButton(mouseButton);
                }
                else if (metadata is WinDomMenuItem)
                {
                    var listItem = (WinDomMenuItem)metadata;

                    result = gRes.MenuItem.GetByMouseButton(mouseButton);
                }
                else if (metadata is WinDomTabItem)
                {
                    var tabItem = (WinDomTabItem)metadata;

                    result = gRes.TabItem.GetByMouseButton(mouseButton);
                }
                else if (metadata is WinDomButton)
                {
                    var button = (WinDomButton)metadata;

                    result = gRes.Button.GetByMouseButton(mouseButton);
                }
                else
                {
                    // Types without a branch of their own land here. The combo box and list
                    // resources are each applied only if present, and types matching neither keep
                    // the Unknown text.
                    if (gRes.Combobox != null)
                    {
                        RecordingComboboxAction.ClickAction action = gRes.Combobox.GetByMouseButton(mouseButton);

                        if (metadata is WinDomComboBox)
                        {
                            result = action.Click;
                        }
                        else if (metadata is WinDomComboBoxItem)
                        {
                            result = action.Select;
                        }
                    }

                    if (gRes.List != null)
                    {
                        RecordingListAction.ClickAction action = gRes.List.GetByMouseButton(mouseButton);

                        if (metadata is WinDomList)
                        {
                            result = action.Click;
                        }
                        else if (metadata is WinDomListItem)
                        {
                            result = action.Select;
                        }
                    }
                }

                result = result.Replace("{name}", metadata.Name).Replace("{type}", metadata.LocalizedControlType);

                // With the window option on and a ClosestRoot known, {window} takes the root's
                // name, and the InWindow text, if any, is appended with its own {window} filled
                // the same way. Otherwise only the exact fragment in "{window}" is removed: a
                // template such as Click "{name}" in "{window}" becomes Click "OK" with a trailing
                // space, and a {window} placed elsewhere is left as it is.
                if (options.Capturing.MetadataIncludeWindowName)
                {
                    if (metadata.ClosestRoot != null)
                    {
                        result = result.Replace("{window}", metadata.ClosestRoot.Name);
                    }
                    else
                    {
                        result = result.Replace("in \"{window}\"", string.Empty);
                    }

                    if (metadata.ClosestRoot != null && !String.IsNullOrEmpty(inWindow))
                    {
                        result += inWindow.Replace("{window}", metadata.ClosestRoot.Name);
                    }
                }
                else
                {
                    result = result.Replace("in \"{window}\"", string.Empty);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and yield an empty string, the same result as
                // a null target or a blank name.
                Common.PDLog.Debug(ex);
            }

            return string.Empty;
        }
    }
}
