/*
 * Writes raw bytes to a serial printer port and waits for the output buffer to drain. Each
 * expected port failure is rethrown as a PrinterPortException whose message names the port.
 */
using System.IO.Ports;
using VelneMex.Helper.Client;

namespace VelneMex.Helper.Tray;

/// <summary>
/// 프린터 포트에 바이트를 그대로 쓴다.
/// </summary>
internal sealed class SerialPrinterPort : IPrinterPort
{
    public void Write(string port, int baud, byte[] data)
    {
        try
        {
            // The 5000 ms write timeout bounds the blocking Write call.
            var sp = new SerialPort(port, baud, Parity.None) { Handshake = Handshake.None, WriteTimeout = 5000 };
            using (sp)
            {
                sp.Open();
                sp.Write(data, 0, data.Length);

                // Write can return while bytes are still queued, so this polls every 20 ms for up
                // to 5 s until BytesToWrite reaches zero.
                var sw = System.Diagnostics.Stopwatch.StartNew();
                while (sp.BytesToWrite > 0 && sw.ElapsedMilliseconds < 5000) Thread.Sleep(20);
                // This timeout is caught below and reported as the printer not responding.
                if (sp.BytesToWrite > 0) throw new TimeoutException();
                sp.Close();
            }
        }
        catch (UnauthorizedAccessException ex) { throw new PrinterPortException("다른 프로그램이 포트를 쓰고 있습니다: " + port, ex); }
        catch (TimeoutException ex)            { throw new PrinterPortException("프린터가 응답하지 않습니다(시간 초과): " + port, ex); }
        catch (IOException ex)                 { throw new PrinterPortException("포트 열기 실패: " + port, ex); }
        catch (ArgumentException ex)           { throw new PrinterPortException("포트 이름이 맞지 않습니다: " + port, ex); }
        catch (InvalidOperationException ex)   { throw new PrinterPortException("포트를 쓸 수 없습니다: " + port, ex); }
    }
}
