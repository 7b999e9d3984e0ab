/*
 * Drives the GSM and Wi-Fi terminal pages against the simulated calculator, checking status lines,
 * the log and the connect, disconnect and SMS commands. Tests tap buttons through Do and wait for
 * log or status text in Show. The SMS test also counts the commands the device received. The
 * connection tests end with LeaveFromThePage, which disconnects while the page is still polling
 * and checks that the app lands on the Bluetooth scan page.
 */
using System.Linq;
using System.Threading;
using Calculator;
using Xunit;
using Cmd = CyveRel.AppShell.CommandCodes;

namespace CymeZo.Tests
{
    /// <summary>The GSM and Wi-Fi terminal pages: status, log and connection commands.</summary>
    public class TerminalTests : AppTest
    {
        [Fact]
        public void GsmPageShowsStatusAndLogAndConnectsToTheServer()
        {
            var calculator = OpenWith("GSM терминал", "+CREG: 0,1");
            string page = Show();
            Assert.Contains("Режим работы: ожидание", page);
            Assert.Contains("(*) GSM модем определен", page);
            Assert.Contains("( ) Подключен к серверу", page);
            Assert.Contains("Баланс: 153,4 руб", page);
            // While not connected, only the stop button is disabled. After connecting, the connect
            // button is disabled instead.
            Assert.Contains("[button] Остановить соединение (disabled)", page);

            Do("tap Установить соединение");
            WaitFor(() => Show().Contains("CONNECT OK"), "the connection in the log");
            WaitFor(() => Show().Contains("Режим работы: передача по TCP/IP") && Show().Contains("(*) Подключен к серверу"), "the new mode");
            Assert.Contains("[button] Установить соединение (disabled)", Show());

            Do("tap Очистить");
            // Clearing empties the shown log at once, so this is asserted without waiting.
            Assert.DoesNotContain("CONNECT OK", Show());

            LeaveFromThePage();
        }

        /// <summary>Disconnects while the page polls its terminal: the next tick finds the login page and does nothing.</summary>
        void LeaveFromThePage()
        {
            Do("tap Отключиться от устройства");
            // The one-second sleep gives the page's polling tick time to run after the disconnect
            // before the scan page is checked.
            Thread.Sleep(1000);
            Assert.Contains("Сканирование устройств Bluetooth", Show());
        }

        [Fact]
        public void SmsNumberMustHaveTenDigits()
        {
            var calculator = OpenWith("GSM терминал", "+CREG: 0,1");
            Do("set " + Num("[entry]") + " 90012");
            Do("tap Отправить СМС");
            // Five digits are rejected with a dialog before anything is sent.
            Assert.True(Dialog("Номер телефона должен состоять из 10 цифр"));

            Do("set " + Num("[entry]") + " 9001234567");
            Do("tap Отправить СМС");
            WaitFor(() => Show().Contains("AT+CMGS=\"+79001234567\""), "the SMS in the log");
            // Ten digits are sent with "+7" in front: 9001234567 becomes "+79001234567". Exactly
            // one GSMSendSMSText confirms that the rejected attempt sent nothing.
            Assert.Single(calculator.Received, c => c == (ushort)Cmd.GSMSendSMSText);
        }

        [Fact]
        public void LogThatWrapsAroundTheDeviceRingBufferIsShownInOrder()
        {
            var calculator = OpenWith("GSM терминал", "+CREG: 0,1");
            // Builds 100 characters, ten copies of "0123456789".
            string first = string.Concat(Enumerable.Repeat("0123456789", 10));
            calculator.GSMLog.Write(first);
            WaitFor(() => Show().Contains(first), "the first part");
            // The next text runs past the end of the device's buffer, so its start lies before the write position.
            string next = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-ring-buffer";
            calculator.GSMLog.Write(next);
            // The page must join the text before the buffer's end with the part written from its
            // start, so first and next appear back to back.
            WaitFor(() => Show().Contains(first + next), "the wrapped part in order");
        }

        [Fact]
        public void WifiPageShowsStatusAndLogAndConnectsAndDisconnects()
        {
            var calculator = OpenWith("Wi-Fi терминал", "WIFI GOT IP");
            string page = Show();
            Assert.Contains("IP адрес: 192.168.10.57", page);
            Assert.Contains("Уровень сигнала: -63 dB", page);
            Assert.Contains("(*) Подключен к точке доступа", page);

            Do("tap Установить соединение");
            // Waits for both the log line and the server flag before asserting the Wi-Fi status
            // line.
            WaitFor(() => Show().Contains("TCP connect 127.0.0.1:5020 OK") && Show().Contains("(*) Подключен к серверу"), "the connection");
            Assert.Contains("Статус: соединен с WiFi-сетью", Show());

            Do("tap Остановить соединение");
            // After stopping, the log shows the close and the server flag clears.
            WaitFor(() => Show().Contains("TCP closed") && Show().Contains("( ) Подключен к серверу"), "the disconnection");

            LeaveFromThePage();
        }
    }
}
