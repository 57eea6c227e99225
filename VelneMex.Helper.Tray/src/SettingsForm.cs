/*
 * A modal dialog that edits the receipt printer settings. The constructor builds the layout, fills
 * the baud list, then applies the current settings, after Sanitized, to the controls. The port
 * list is rebuilt from the serial ports the system reports. A legacy config.ini can be picked and
 * applied to the controls through the same Apply path. Only the Save click builds a new
 * PrinterSettings into Result, so any other way of closing leaves it null, and the caller must
 * check both the dialog result and Result.
 */
using VelneMex.Helper.Client;

namespace VelneMex.Helper.Tray;

// 영수증 프린터 설정 창. 포트·속도를 고르고 '저장'으로 확정합니다.
sealed class SettingsForm : Form
{
    /// <summary>
    /// Placeholder kept as the first port entry. SelectedPort maps it back to an empty string, so
    /// it never reaches saved settings.
    /// </summary>
    const string NoPort = "(없음)";

    readonly CheckBox _use;
    readonly ComboBox _port;
    readonly ComboBox _baud;

    // 저장을 누르면 채워지는 새 설정(취소하면 null).
    public PrinterSettings? Result { get; private set; }

    public SettingsForm(PrinterSettings current)
    {
        _use = new CheckBox { Text = "영수증 출력 사용", AutoSize = true };
        _port = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        _baud = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        Text = "영수증 프린터 설정";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ShowInTaskbar = true;
        TopMost = true;

        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Font = new Font("맑은 고딕", 9F);
        Padding = new Padding(12);

        var panel = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
        panel.Controls.Add(_use, 0, 0);
        panel.SetColumnSpan(_use, 2);
        panel.Controls.Add(new Label { Text = "포트", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
        panel.Controls.Add(_port, 1, 1);
        panel.Controls.Add(new Label { Text = "속도", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
        panel.Controls.Add(_baud, 1, 2);

        var refresh = new Button { Text = "포트 다시 찾기", AutoSize = true };
        // The current choice is passed back in, so a rescan keeps it listed and selected even when
        // the port is no longer reported.
        refresh.Click += (_, _) => FillPorts(SelectedPort());
        var importLegacy = new Button { Text = "예전 프로그램 설정 가져오기…", AutoSize = true };
        importLegacy.Click += (_, _) => ImportLegacy();
        var row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
        row.Controls.AddRange(new Control[] { refresh, importLegacy });
        panel.Controls.Add(row, 0, 3);
        panel.SetColumnSpan(row, 2);

        var hint = new Label
        {
            AutoSize = true, MaximumSize = new Size(360, 0), ForeColor = SystemColors.GrayText,
            Text = "프린터는 COM 포트로 바로 연결합니다(USB-시리얼도 COM 번호로 보임). 이 PC 에만 저장되고 직원이 바뀌어도 그대로입니다.",
        };
        panel.Controls.Add(hint, 0, 4);
        panel.SetColumnSpan(hint, 2);

        var save = new Button { Text = "저장", DialogResult = DialogResult.OK, AutoSize = true };
        var cancel = new Button { Text = "취소", DialogResult = DialogResult.Cancel, AutoSize = true };
        // Result is built in the click handler, before the OK result closes the form. The baud
        // falls back to 9600 when no baud item is selected.
        save.Click += (_, _) => Result = new PrinterSettings
        {
            Enabled = _use.Checked, Port = SelectedPort(), Baud = (int)(_baud.SelectedItem ?? 9600),
        };
        var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
        buttons.Controls.AddRange(new Control[] { cancel, save });
        panel.Controls.Add(buttons, 0, 5);
        panel.SetColumnSpan(buttons, 2);
        AcceptButton = save;
        CancelButton = cancel;

        Controls.Add(panel);

        // Baud items are added before Apply, so setting SelectedItem there has entries to match
        // against.
        foreach (var b in PrinterSettings.Bauds) _baud.Items.Add(b);

        Apply(current);
    }

    /// <summary>
    /// Shared by the constructor and ImportLegacy. It sanitizes the settings first, then sets the
    /// checkbox, rebuilds the port list around the port and selects the baud.
    /// </summary>
    void Apply(PrinterSettings s)
    {
        s = s.Sanitized();
        _use.Checked = s.Enabled;
        FillPorts(s.Port);
        _baud.SelectedItem = s.Baud;
    }

    /// <summary>
    /// An empty string means no port. Both the placeholder and an empty selection map to it.
    /// </summary>
    string SelectedPort() => _port.SelectedItem is string p && p != NoPort ? p : "";

    /// <summary>
    /// Rebuilds the list from scratch with the placeholder first. If enumeration throws, it is
    /// treated as no ports found. Names passing IsValidPort are deduplicated and sorted by the
    /// number after their first three characters. For example, COM2 gets key 2 and COM10 gets key
    /// 10, so COM2 comes first, and a name whose tail is not a number gets key 999 and sorts after
    /// them.
    /// </summary>
    void FillPorts(string selected)
    {
        _port.Items.Clear();
        _port.Items.Add(NoPort);
        string[] found;
        try
        {
            found = System.IO.Ports.SerialPort.GetPortNames();
        }
        catch (Exception)
        {
            found = Array.Empty<string>();
        }
        var names = found
            .Where(PrinterSettings.IsValidPort)
            .Distinct()
            .OrderBy(n => int.TryParse(n.AsSpan(3), out var number) ? number : 999)
            .ToList();
        // A saved port the system did not report is put at the top, so opening and saving the
        // dialog does not silently drop it.
        if (selected.Length > 0 && !names.Contains(selected)) names.Insert(0, selected);
        foreach (var n in names) _port.Items.Add(n);
        _port.SelectedItem = selected.Length > 0 ? selected : NoPort;
    }

    /// <summary>
    /// The first legacy file found among the candidate paths only preselects the file in the
    /// dialog. The user still chooses, and only the chosen file is read. If it yields no settings,
    /// a warning is shown and the controls stay unchanged. Otherwise the values go only into the
    /// controls, and nothing is kept until Save.
    /// </summary>
    void ImportLegacy()
    {
        var found = LegacyIni.FindFirst(LegacyIni.CandidatePaths());
        using var dlg = new OpenFileDialog
        {
            Title = "예전 그룹웨어 프로그램 폴더의 config.ini 고르기",
            Filter = "config.ini|config.ini|INI 파일 (*.ini)|*.ini",
            CheckFileExists = true,
        };
        if (found != null)
        {
            dlg.InitialDirectory = Path.GetDirectoryName(found.Value.path);
            dlg.FileName = Path.GetFileName(found.Value.path);
        }
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var printer = LegacyIni.ReadFile(dlg.FileName);
        if (printer is null)
        {
            System.Windows.Forms.MessageBox.Show(this, "이 파일에서 영수증 프린터 설정([ETC] Prt_Use·Port·Baud)을 찾지 못했습니다.",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        Apply(printer);
    }
}
