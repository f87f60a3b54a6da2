/*
 * Builds a fixed-size, two-column settings dialog in code for one context. The constructor first
 * loads that context's values into PluginImpl's static fields, then creates each control
 * pre-filled from those fields. The left column holds a URL box and an external-only checkbox for
 * each call event, plus the minimum duration. The right column holds the current user's name and
 * number, the number-format list with a live sample, and a legend of URL placeholders. Only OK
 * copies the controls back into the static fields and saves them for the context; Cancel closes
 * without writing anything.
 */
namespace SilentUrlEventConnector
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Settings dialog opened by PluginImpl.OpenSettings. It shows the settings of one context and
    /// OK writes them back to the static fields of PluginImpl and to the registry.
    /// </summary>
    internal class OptionsDlg : Form
    {
        /// <summary>
        /// Kept only so that OnOk saves under the same context the constructor loaded.
        /// </summary>
        private readonly string _context;
        private readonly TextBox _urlIncoming;
        private readonly TextBox _urlOutgoing;
        private readonly TextBox _urlEstablished;
        private readonly TextBox _urlCleared;
        private readonly TextBox _urlMissed;
        private readonly CheckBox _onlyExternIncoming;
        private readonly CheckBox _onlyExternOutgoing;
        private readonly CheckBox _onlyExternEstablished;
        private readonly CheckBox _onlyExternCleared;
        private readonly CheckBox _onlyExternMissed;
        private readonly TextBox _minimumDuration;
        private readonly TextBox _currentUserName;
        private readonly TextBox _currentUserNumber;
        private readonly ComboBox _numberFormat;

        public OptionsDlg(string context)
        {
            this._context = context;
            // Loading runs before any control is created, because every control below takes its
            // starting value from PluginImpl's static fields.
            Utils.LoadValues(context);

            this.Text = Language.GetString("Options_Title");
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            // A width of 900 fits two 450-wide columns side by side, and the height of 480 leaves
            // room for the buttons at y 440, below the 430-high columns.
            this.ClientSize = new Size(900, 480);

            // AddTextBox adds a label and then the box, and each AddCheckBox follows the URL it
            // belongs to. The top-down panel therefore stacks label, URL box and checkbox for each
            // event in turn.
            var events = this.AddColumn(0);
            this._urlIncoming = this.AddTextBox(events, "OptionsIncomingCall", PluginImpl._urlIncoming);
            this._onlyExternIncoming = this.AddCheckBox(events, PluginImpl._onlyExternIncoming);
            this._urlOutgoing = this.AddTextBox(events, "OptionsOutgoingCall", PluginImpl._urlOutgoing);
            this._onlyExternOutgoing = this.AddCheckBox(events, PluginImpl._onlyExternOutgoing);
            this._urlEstablished = this.AddTextBox(events, "Options_CallEstablished", PluginImpl._urlEstablished);
            this._onlyExternEstablished = this.AddCheckBox(events, PluginImpl._onlyExternEstablished);
            this._urlCleared = this.AddTextBox(events, "Options_CallCleared", PluginImpl._urlCleared);
            this._onlyExternCleared = this.AddCheckBox(events, PluginImpl._onlyExternCleared);
            this._urlMissed = this.AddTextBox(events, "Options_CallMissed", PluginImpl._urlMissed);
            this._onlyExternMissed = this.AddCheckBox(events, PluginImpl._onlyExternMissed);
            // The minimum duration stays plain text here, and OnOk stores whatever is typed.
            this._minimumDuration = this.AddTextBox(events, "Options_CallClearedDurationMinimum", PluginImpl._minimumDuration);

            var others = this.AddColumn(450);
            this.AddLabel(others, Language.GetString("Options_CurrentUser"));
            this._currentUserName = this.AddTextBox(others, "Options_UserName", PluginImpl._currentUserName);
            this._currentUserNumber = this.AddTextBox(others, "Options_UserNumber", PluginImpl._currentUserNumber);

            this.AddLabel(others, Language.GetString("Options_Numberformat"));
            this._numberFormat = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            // The items are the pattern strings themselves, so the selected item is exactly the
            // value OnOk stores in _numberFormat.
            this._numberFormat.Items.AddRange(new object[]
            {
                Defines.REGISTRY_KEY_NUMBER_FORMAT_PLUS,
                Defines.REGISTRY_KEY_NUMBER_FORMAT_E123,
                Defines.REGISTRY_KEY_NUMBER_FORMAT_PLUS_ZERO,
                Defines.REGISTRY_KEY_NUMBER_FORMAT_ZERO,
                Defines.REGISTRY_KEY_NUMBER_FORMAT_ZERO_ZERO,
                Defines.REGISTRY_KEY_NUMBER_FORMAT_PLUS_ZERO_BRACKET
            });
            others.Controls.Add(this._numberFormat);
            this.AddLabel(others, "C: " + Language.GetString("Options_Countrycode") + Environment.NewLine
                + "A: " + Language.GetString("Options_Areacode") + Environment.NewLine
                + "N: " + Language.GetString("Options_Number"));
            // The sample fills the pattern the way PluginImpl.FormatPhoneNumber does, for +49 30 123456.
            var sample = this.AddLabel(others, string.Empty);
            // The handler is attached before SelectedItem is set below, so the sample is filled
            // for the starting pattern too. Trace for a pattern such as "+C A N": C becomes 49, A
            // becomes 30 and N becomes 123456, giving "+49 30 123456". The inserted digits contain
            // no C, A or N, so the order of the replacements does not matter.
            this._numberFormat.SelectedIndexChanged += (sender, e) =>
                sample.Text = Language.GetString("Options_Sample") + " " + ((string)this._numberFormat.SelectedItem).Replace("C", "49").Replace("A", "30").Replace("N", "123456");
            // An empty or unset stored format selects the default pattern instead.
            this._numberFormat.SelectedItem = string.IsNullOrEmpty(PluginImpl._numberFormat) ? Defines.REGISTRY_KEY_NUMBER_FORMAT_DEFAULT : PluginImpl._numberFormat;

            // Each placeholder constant is listed beside its localized meaning, one per line.
            this.AddLabel(others, Language.GetString("Options_LabelPlaceholder") + Environment.NewLine
                + PluginImpl.CALLER_NAME + "  " + Language.GetString("Options_LabelCallerName") + Environment.NewLine
                + PluginImpl.CALLER_NUMBER + "  " + Language.GetString("Options_LabelCallerNumber") + Environment.NewLine
                + PluginImpl.CALLEE_NAME + "  " + Language.GetString("Options_LabelCalleeName") + Environment.NewLine
                + PluginImpl.CALLEE_NUMBER + "  " + Language.GetString("Options_LabelCalleeNumber") + Environment.NewLine
                + PluginImpl.CALL_ID + "  " + Language.GetString("Options_LabelCallId") + Environment.NewLine
                + PluginImpl.CALL_GUID + "  " + Language.GetString("Options_LabelCallGuid") + Environment.NewLine
                + PluginImpl.DURATION + "  " + Language.GetString("Options_LabelDuration") + Environment.NewLine
                + PluginImpl.DIRECTION + "  " + Language.GetString("Options_LabelDirection"));

            // OK runs OnOk through its Click handler and closes the modal dialog with
            // DialogResult.OK. Cancel only closes it, so none of the fields are written.
            var ok = new Button { Text = Language.GetString("Common_ButtonOK"), DialogResult = DialogResult.OK, Location = new Point(700, 440) };
            ok.Click += this.OnOk;
            var cancel = new Button { Text = Language.GetString("Common_ButtonCancel"), DialogResult = DialogResult.Cancel, Location = new Point(790, 440) };
            this.Controls.Add(ok);
            this.Controls.Add(cancel);
            // These two assignments map Enter to OK, which saves, and Escape to Cancel, which
            // discards.
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        /// <summary>
        /// Copies every control into PluginImpl's static fields. SaveValues is called last, after
        /// all the fields hold the dialog's values.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            PluginImpl._urlIncoming = this._urlIncoming.Text;
            PluginImpl._urlOutgoing = this._urlOutgoing.Text;
            PluginImpl._urlEstablished = this._urlEstablished.Text;
            PluginImpl._urlCleared = this._urlCleared.Text;
            PluginImpl._urlMissed = this._urlMissed.Text;
            PluginImpl._onlyExternIncoming = this._onlyExternIncoming.Checked;
            PluginImpl._onlyExternOutgoing = this._onlyExternOutgoing.Checked;
            PluginImpl._onlyExternEstablished = this._onlyExternEstablished.Checked;
            PluginImpl._onlyExternCleared = this._onlyExternCleared.Checked;
            PluginImpl._onlyExternMissed = this._onlyExternMissed.Checked;
            PluginImpl._minimumDuration = this._minimumDuration.Text;
            PluginImpl._currentUserName = this._currentUserName.Text;
            PluginImpl._currentUserNumber = this._currentUserNumber.Text;
            // A stored pattern that is not one of the six leaves the box empty and is kept.
            PluginImpl._numberFormat = (string)this._numberFormat.SelectedItem ?? PluginImpl._numberFormat;
            Utils.SaveValues(this._context);
        }

        private FlowLayoutPanel AddColumn(int left)
        {
            // With WrapContents off, each column stays a single top-down list, and controls that
            // go past 430 pixels are clipped rather than moved into a new column.
            var column = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, Location = new Point(left, 0), Size = new Size(450, 430) };
            this.Controls.Add(column);
            return column;
        }

        private Label AddLabel(FlowLayoutPanel column, string text)
        {
            // AutoSize lets the multi-line legend labels grow to fit their text.
            var label = new Label { Text = text, AutoSize = true };
            column.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// resourceID is a string-table key that is looked up for the label; it is not the label
        /// text itself.
        /// </summary>
        private TextBox AddTextBox(FlowLayoutPanel column, string resourceID, string value)
        {
            this.AddLabel(column, Language.GetString(resourceID));
            // A width of 430 leaves a margin inside the 450-wide column.
            var textBox = new TextBox { Text = value, Width = 430 };
            column.Controls.Add(textBox);
            return textBox;
        }

        private CheckBox AddCheckBox(FlowLayoutPanel column, bool value)
        {
            // Every checkbox has the same caption. Only its place under a URL box shows which
            // event it applies to.
            var checkBox = new CheckBox { Text = Language.GetString("Options_OnlyExternalCalls"), Checked = value, AutoSize = true };
            column.Controls.Add(checkBox);
            return checkBox;
        }
    }
}
