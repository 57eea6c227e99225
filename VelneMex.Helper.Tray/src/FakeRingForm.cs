/*
 * A modal test dialog that collects an incoming phone number, prefilled with a sample. The caller
 * shows it, checks for OK and then reads Number.
 */
namespace VelneMex.Helper.Tray;

// 가짜 전화 수신을 누르면 여는 창 — 걸려 온 번호를 넣습니다(개발자가 별도 도구 없이 확인).
sealed class FakeRingForm : Form
{
    readonly TextBox _num;

    /// <summary>
    /// Read after the dialog closes with OK. Trimming only strips outer whitespace, so hyphens and
    /// any other characters pass through for the caller to check.
    /// </summary>
    public string Number => _num.Text.Trim();

    public FakeRingForm()
    {
        _num = new TextBox { Width = 200, Text = "010-1234-5678" };
        Text = "가짜 전화 수신 시험";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Font = new Font("맑은 고딕", 9F);
        Padding = new Padding(12);

        // Each button's DialogResult closes the modal dialog with that result without a click
        // handler. AcceptButton and CancelButton map Enter and Esc to these buttons.
        var ok = new Button { Text = "수신", DialogResult = DialogResult.OK, AutoSize = true };
        var cancel = new Button { Text = "취소", DialogResult = DialogResult.Cancel, AutoSize = true };
        var panel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown };
        panel.Controls.Add(new Label { Text = "걸려 온 번호 (숫자·하이픈)", AutoSize = true });
        panel.Controls.Add(_num);
        var btns = new FlowLayoutPanel { AutoSize = true };
        btns.Controls.AddRange(new Control[] { ok, cancel });
        panel.Controls.Add(btns);
        Controls.Add(panel);
        AcceptButton = ok;
        CancelButton = cancel;
    }
}
