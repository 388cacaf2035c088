/*
 * Runs end-to-end tests of FlexyMiniRegisterDlg. Each test opens the real form, sets its private
 * controls through reflection, clicks buttons, and checks what CCommLib writes to the console,
 * which SetUp redirects into a StringWriter. Modal message boxes are answered by a 50 ms Windows
 * Forms timer. The timer records each box's text and closes it with the next queued DialogResult,
 * so Click queues replies before the click that raises them. SetUp and TearDown delete the config
 * file beside the executable and clear MiniRegCfg.CfgFileValue, so every test starts from the same
 * state. The last two tests check ComComparer and TxtUtil directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Telbetec.ElcommLib;
using Telbetec.Utils;

namespace Telbetec.FlexyMiniRegister.Tests
{
    /// <summary>
    /// Drives the real dialog, with the real config file and the stand-in register, as a user
    /// would: fills controls, clicks buttons and answers the message boxes from a timer.
    /// </summary>
    [TestFixture]
    public class DialogTests
    {
        /// <summary>
        /// The dialog under test; it is disposed and set back to null in TearDown.
        /// </summary>
        private FlexyMiniRegisterDlg form;
        /// <summary>
        /// Collects everything written to the console during a test, including each CCommLib
        /// printout; it is read through Printed.
        /// </summary>
        private StringWriter printed;
        /// <summary>
        /// The console writer from before SetUp, put back in TearDown.
        /// </summary>
        private TextWriter stdout;
        /// <summary>
        /// Replies for the coming message boxes, taken in order; when it is empty, a box is closed
        /// with OK.
        /// </summary>
        private readonly Queue<DialogResult> answers = new Queue<DialogResult>();
        /// <summary>
        /// Text of each message box closed by the timer, in the order the boxes appeared.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread. Tick messages are pumped by
        /// the message box's modal loop too, which lets the handler close a box while
        /// MessageBox.Show is still waiting.
        /// </summary>
        private System.Windows.Forms.Timer boxCloser;

        [SetUp]
        public void SetUp()
        {
            // Pins the culture of the thread that also runs the form, so that culture-dependent
            // parsing and formatting of prices such as 1.20 do not change with machine settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Every test starts without a config file; tests that need settings write one before
            // Open. File.Delete does nothing when the file is absent.
            File.Delete(MyFile.CfgFilePath);
            // MiniRegCfg is static and outlives a form, so a RefundMode value read by an earlier
            // test is cleared here.
            MiniRegCfg.CfgFileValue = null;
            answers.Clear();
            messages.Clear();
            stdout = Console.Out;
            printed = new StringWriter();
            Console.SetOut(printed);
            // Checks every 50 ms for an open message box; see CloseMessageBox.
            boxCloser = new System.Windows.Forms.Timer { Interval = 50 };
            boxCloser.Tick += CloseMessageBox;
            boxCloser.Start();
        }

        [TearDown]
        public void TearDown()
        {
            // Disposing the timer stops it, so no Tick reaches a form that is being disposed.
            boxCloser.Dispose();
            if (form != null)
            {
                form.Dispose();
                form = null;
            }
            // TearDown also runs after a failed assertion, so normal console output always comes
            // back.
            Console.SetOut(stdout);
            // Removes any config file written by the test or by the form's closing.
            File.Delete(MyFile.CfgFilePath);
        }

        /// <summary>
        /// Closes at most one message box per tick. It finds the box among the open forms, stores
        /// its text and sets its DialogResult, and that ends the waiting MessageBox.Show with this
        /// reply.
        /// </summary>
        private void CloseMessageBox(object sender, EventArgs e)
        {
            foreach (Form open in Application.OpenForms)
            {
                // The box is recognised by its class name, and its text is read from the private
                // field msgbox_text through reflection.
                if (open.GetType().Name == "MessageBoxForm")
                {
                    messages.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
                    // Unplanned boxes get OK, so a test that queues nothing still proceeds.
                    open.DialogResult = answers.Count > 0 ? answers.Dequeue() : DialogResult.OK;
                    // A second box that is already open is handled on a later tick.
                    return;
                }
            }
        }

        /// <summary>
        /// Reads a private instance field of the dialog by name, mostly controls; GetField gives
        /// null for a wrong name, and GetValue then throws.
        /// </summary>
        private T Get<T>(string name)
        {
            return (T)typeof(FlexyMiniRegisterDlg).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Invokes a private instance or static method of the dialog; the tests use it for Leave
        /// and MouseDown handlers instead of moving focus or the mouse.
        /// </summary>
        private object Call(string name, params object[] arguments)
        {
            return typeof(FlexyMiniRegisterDlg).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(form, arguments);
        }

        /// <summary>
        /// Opens the dialog; by default on the Euro-155TE register over Ethernet to localhost, so
        /// that no serial port is needed.
        /// </summary>
        private void Open(bool ethernet = true)
        {
            form = new FlexyMiniRegisterDlg();
            form.Show();
            // Processes pending window messages so that the newly shown form settles before its
            // controls are changed.
            Application.DoEvents();
            if (ethernet)
            {
                // Index 3 is Euro-155TE, as the type list follows CCommLib's order from index 1.
                // It is one of the two types for which CCommLib accepts a TCP port, and the type
                // is chosen before the Ethernet button is checked.
                Get<ComboBox>("v_cbEcrType").SelectedIndex = 3;
                Get<RadioButton>("v_chbEthernet").Checked = true;
                Get<TextBox>("v_tbHostAddress").Text = "localhost";
            }
        }

        /// <summary>
        /// Replies are queued before the click because PerformClick runs the handler at once, and
        /// any box it shows is answered while the handler waits.
        /// </summary>
        private void Click(string button, params DialogResult[] replies)
        {
            foreach (DialogResult reply in replies)
            {
                answers.Enqueue(reply);
            }
            Get<Button>(button).PerformClick();
            // Handles messages posted by the click before the test asserts.
            Application.DoEvents();
        }

        /// <summary>
        /// Fills the item fields and presses a sell button, by default the plain sale. In these
        /// tests VAT index 0 prints as level A at 23 %.
        /// </summary>
        private void Sell(string name, string price, string quantity, int vat = 0, string button = "sellItemButton")
        {
            Get<TextBox>("v_eItemName").Text = name;
            Get<TextBox>("v_eUnitPrice").Text = price;
            Get<TextBox>("v_eQuantity").Text = quantity;
            Get<ComboBox>("v_cbVatIndex").SelectedIndex = vat;
            Click(button);
        }

        /// <summary>
        /// Connects the form's CCommLib here, because GetDeviceInfo returns NotConnected otherwise.
        /// Connect only succeeds after the form has set a register type and port. The receipt state
        /// is held in the library object rather than the connection, so Disconnect leaves it as it
        /// was.
        /// </summary>
        private string Status()
        {
            CCommLib ecr = Get<CCommLib>("ecr");
            string status;
            ecr.Connect(null, null);
            ecr.GetDeviceInfo(@"FiscalInfo\status", out status);
            ecr.Disconnect();
            return status;
        }

        private string Printed
        {
            get
            {
                return printed.ToString();
            }
        }

        [Test]
        public void StartListsRegistersSortedPortsAndReadsConfig()
        {
            // The line without '=' must be skipped, while EcrType=2 still selects the third type,
            // Euro-80.
            File.WriteAllText(MyFile.CfgFilePath, "no separator\nEcrType=2\n");
            Open(false);
            ComboBox ecrType = Get<ComboBox>("v_cbEcrType");
            Assert.IsNotNull(form.Icon);
            CollectionAssert.AreEqual(new[] { "Euro-50", "Euro-150", "Euro-80", "Euro-155TE", "Euro-2100i" }, ecrType.Items);
            Assert.AreEqual(2, ecrType.SelectedIndex);
            string[] ports = SerialPort.GetPortNames();
            // The port list must equal the machine's serial ports sorted by ComComparer, so COM2
            // stays ahead of COM10.
            Array.Sort(ports, new ComComparer());
            CollectionAssert.AreEqual(ports, Get<ComboBox>("v_cbPort").Items);
        }

        [Test]
        public void SettingsAreWrittenOnCloseAndReadBack()
        {
            // FixedEcr and RefundMode have no control of their own; the expected lines show them
            // written back after the control settings.
            File.WriteAllText(MyFile.CfgFilePath, "FixedEcr=1\nRefundMode=1\n");
            Open();
            Get<CheckBox>("v_chbClearDataAfterSend").Checked = true;
            // Closing the form writes the config file.
            form.Close();
            string[] saved = File.ReadAllLines(MyFile.CfgFilePath);
            // EcrType=3 is the index chosen by Open. Port is whatever the port box showed, which
            // depends on the machine's serial ports.
            CollectionAssert.AreEqual(new[] { "EcrType=3", "Port=" + Get<ComboBox>("v_cbPort").Text, "Host=localhost", "Ethernet=1", "ClearAfter=1", "FixedEcr=1", "RefundMode=1" }, saved);
            form.Dispose();

            // Cleared as SetUp does, so the second form must read RefundMode from the file again.
            MiniRegCfg.CfgFileValue = null;
            Open(false);
            Assert.AreEqual(3, Get<ComboBox>("v_cbEcrType").SelectedIndex);
            // FixedEcr=1 must lock the register type list.
            Assert.IsFalse(Get<ComboBox>("v_cbEcrType").Enabled);
            Assert.IsTrue(Get<RadioButton>("v_chbEthernet").Checked);
            Assert.AreEqual("localhost", Get<TextBox>("v_tbHostAddress").Text);
            Assert.IsTrue(Get<CheckBox>("v_chbClearDataAfterSend").Checked);
            Assert.IsTrue(MiniRegCfg.WarningRefundMode);
        }

        [Test]
        public void ConnectionShowsEthernetOnlyWhereSupportedAndRefusesEmptyHost()
        {
            Open(false);
            // Without a config file, the type first selected must not offer Ethernet; Euro-2100i
            // at index 4 does.
            Assert.IsFalse(Get<RadioButton>("v_chbEthernet").Visible);
            Get<ComboBox>("v_cbEcrType").SelectedIndex = 4;
            Assert.IsTrue(Get<RadioButton>("v_chbEthernet").Visible);

            Get<ComboBox>("v_cbPort").Items.Clear();
            // A right-click on the emptied port box must refill it with every system port; the
            // handler is called directly.
            Call("Port_MouseDown", null, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
            Assert.AreEqual(SerialPort.GetPortNames().Length, Get<ComboBox>("v_cbPort").Items.Count);

            Get<RadioButton>("v_chbEthernet").Checked = true;
            // CCommLib rejects a TCP port only when it is exactly the six-character prefix, so it
            // would take this eight-character value. The message with no printout therefore shows
            // that the form itself refuses a blank host, before any register call.
            Get<TextBox>("v_tbHostAddress").Text = "TCP://  ";
            Sell("Chlieb", "1.20", "1");
            CollectionAssert.AreEqual(new[] { "Nie je nastavená platná adresa zariadenia!" }, messages);
            Assert.AreEqual("", Printed);
            Assert.IsTrue(form.Enabled);
        }

        [Test]
        public void SellItemBeginsReceiptAndPrintsItem()
        {
            Open();
            // The expected line is the item at quantity 6 (2 × 3) and amount 1.20 × 6 = 7.20. It
            // is laid out in CCommLib's columns: the name padded to 24, the quantity to 8, " x ",
            // the price to 9, the amount to 10, then the level letter.
            Sell("Chlieb", "1.20", "2*3");
            StringAssert.Contains("POKLADNIČNÝ DOKLAD", Printed);
            StringAssert.Contains("Chlieb                         6 x      1.20      7.20 A", Printed);
            Assert.AreEqual("Opened", Status());
            // With a receipt open, the settings must be locked while void and payment are offered.
            Assert.IsFalse(Get<GroupBox>("v_grpConfig").Enabled);
            Assert.IsTrue(Get<Button>("v_btnReceiptVoid").Enabled);
            Assert.IsTrue(Get<Button>("v_btnSendPayment").Enabled);
        }

        [Test]
        public void ReturnableContainerIsSoldAndBoughtBack()
        {
            Open();
            // The expected letter E is 'A' + 5 − 1, the container level, which CCommLib accepts
            // only from SC and RC. The sale is 4 × 0.15 = 0.60, and the buyback of 2 is negated to
            // −0.30.
            Get<CheckBox>("v_chbReturnablePack").Checked = true;
            Sell("Flasa", "0.15", "4");
            Sell("Flasa", "0.15", "2", 0, "repurchaseContainerButton");
            StringAssert.Contains("0.60 E", Printed);
            StringAssert.Contains("-0.30 E", Printed);
        }

        [Test]
        public void CorrectionCarriesOriginalReference()
        {
            Open();
            // Index 2 is a correction. CCommLib's BR refuses a non-sale without a reference, so
            // the first attempt must show the InvalidInputData text and print nothing.
            Get<ComboBox>("documentTypeComboBox").SelectedIndex = 2;
            Sell("Chlieb", "1.20", "1");
            CollectionAssert.AreEqual(new[] { "Neplatné vstupné údaje." }, messages);
            Get<TextBox>("originalReferenceNumberTextBox").Text = "O-123";
            Sell("Chlieb", "1.20", "1");
            // Corrections count negative, hence −1.20.
            StringAssert.Contains("OPRAVA\nPôvodný doklad: O-123", Printed.Replace("\r", ""));
            StringAssert.Contains("-1.20 A", Printed);
        }

        [Test]
        public void TrainingReceiptStaysOutOfDayTotals()
        {
            Open();
            // Training must also lock paragon entry. CCommLib adds only non-training receipts to
            // the day totals, so the closing below must count 0 receipts.
            Get<CheckBox>("trainingModeCheckBox").Checked = true;
            Get<CheckBox>("v_chbEndReceiptOnSale").Checked = true;
            Assert.IsFalse(Get<CheckBox>("paragonCheckBox").Enabled);
            Sell("Chlieb", "1.20", "1");
            StringAssert.Contains("*** TRÉNINGOVÝ DOKLAD ***", Printed);
            // Yes answers the closing question so that the report runs.
            Click("v_btnReport", DialogResult.Yes);
            StringAssert.Contains("Počet dokladov: 0", Printed);
        }

        [Test]
        public void ParagonAndCustomerGoWithFirstItemAfterValidation()
        {
            Open();
            Get<CheckBox>("paragonCheckBox").Checked = true;
            Get<CheckBox>("customerCheckBox").Checked = true;
            Get<ComboBox>("customerTypeComboBox").SelectedIndex = 1;
            // Paragon number 0 fails CCommLib's check for 1 to 10 digits with a value above 0, and
            // SK1234567 must be refused as well. Both fields must turn pink and nothing may be
            // sent.
            Get<TextBox>("paragonNumberTextBox").Text = "0";
            Get<TextBox>("customerIdentTextBox").Text = "SK1234567";
            Get<DateTimePicker>("paragonDatePicker").Value = DateTime.Today.AddDays(-1);
            Sell("Chlieb", "1.20", "1");
            Assert.AreEqual(Color.LightPink, Get<TextBox>("paragonNumberTextBox").BackColor);
            Assert.AreEqual(Color.LightPink, Get<TextBox>("customerIdentTextBox").BackColor);
            Assert.AreEqual("", Printed);

            Get<TextBox>("paragonNumberTextBox").Text = "12";
            Get<TextBox>("customerIdentTextBox").Text = "SK12345678";
            Get<DateTimePicker>("paragonDatePicker").Value = DateTime.Today.AddDays(1);
            // A paragon date after today must disable selling.
            Assert.IsFalse(Get<Button>("sellItemButton").Enabled);
            Get<DateTimePicker>("paragonDatePicker").Value = new DateTime(2024, 5, 3);
            Get<DateTimePicker>("paragonTimePicker").Value = new DateTime(2024, 5, 3, 14, 5, 0);
            Sell("Chlieb", "1.20", "1");
            // The paragon and customer lines must print before the first item, because CCommLib
            // takes PAR and CUST only while no item is on the receipt. The date and time print as
            // ddMMyyyy and HHmm, and customer type index 1 sends ICDPH.
            StringAssert.Contains("Paragon č. 12 03052024 1405\nZákazník ICDPH SK12345678\nChlieb", Printed.Replace("\r", ""));
            // Once an item is on the receipt, the customer choice must be locked.
            Assert.IsFalse(Get<CheckBox>("customerCheckBox").Enabled);
        }

        [Test]
        public void AutoEndPaysAtOnceAndRefundModeAsksFirst()
        {
            File.WriteAllText(MyFile.CfgFilePath, "RefundMode=1\n");
            Open();
            Get<CheckBox>("v_chbEndReceiptOnSale").Checked = true;
            // Payment index 2 must be card, printed as Karta.
            Get<ComboBox>("v_cbPaymentType").SelectedIndex = 2;
            Get<TextBox>("v_eItemName").Text = "Chlieb";
            Get<TextBox>("v_eUnitPrice").Text = "1.20";
            Get<TextBox>("v_eQuantity").Text = "1";
            Get<ComboBox>("v_cbVatIndex").SelectedIndex = 0;
            // The confirmation asked because of RefundMode=1 is refused first, so nothing must
            // reach the register.
            Click("sellItemButton", DialogResult.No);
            Assert.AreEqual("", Printed);
            Click("sellItemButton", DialogResult.Yes);
            // One question for each click; messages[1] is the question of the second click.
            Assert.AreEqual(2, messages.Count);
            StringAssert.StartsWith("Predaj položky vykoná", messages[1]);
            // Card covers the whole 1.20, with the name padded to 42 columns and the amount to 10.
            StringAssert.Contains("Karta                                           1.20", Printed);
            Assert.AreEqual("Registered", Status());
            // The first registered receipt gets reference 000001, the counter formatted D6, and
            // the form must show it.
            Assert.AreEqual("000001", Get<TextBox>("receiptIdentifierTextBox").Text);
        }

        [Test]
        public void PaymentOfGivenValueKeepsReceiptOpenUntilPaid()
        {
            Open();
            Sell("Chlieb", "10", "1");
            Get<TextBox>("v_ePaymentValue").Text = "4.02";
            // A value of 4.02 must keep payment disabled, while 4 below enables it.
            Assert.IsFalse(Get<Button>("v_btnSendPayment").Enabled);
            Get<TextBox>("v_ePaymentValue").Text = "4";
            // Paying 4 of 10 leaves 6 owed, so the receipt stays Opened. Items and void must be
            // locked, as CCommLib refuses both once anything is paid.
            Click("v_btnSendPayment");
            Assert.AreEqual("Opened", Status());
            Assert.IsFalse(Get<Button>("sellItemButton").Enabled);
            Assert.IsFalse(Get<Button>("v_btnReceiptVoid").Enabled);
            Get<TextBox>("v_ePaymentValue").Text = "10";
            Click("v_btnSendPayment");
            // Cash of 10 against the 6 still owed makes paid 14 against a total of 10. CCommLib
            // prints 14 − 10 = 4.00 as change, and only cash may exceed the rest.
            StringAssert.Contains("Vydané                                          4.00", Printed);
            Assert.AreEqual("Registered", Status());
            Assert.IsTrue(Get<Button>("sellItemButton").Enabled);
        }

        [Test]
        public void ForeignCashOnEuro80GivesUnsupportedPaymentMessage()
        {
            Open(false);
            Get<ComboBox>("v_cbEcrType").SelectedIndex = 2;
            Get<ComboBox>("v_cbPort").Items.Add("COM1");
            // COM1 is added by hand so that the test needs no real port, and the item group is
            // enabled directly.
            Get<ComboBox>("v_cbPort").SelectedItem = "COM1";
            Get<GroupBox>("v_grpItem").Enabled = true;
            Sell("Chlieb", "1", "1");
            Get<ComboBox>("v_cbPaymentType").SelectedIndex = 3;
            Get<TextBox>("v_ePaymentValue").Text = "1";
            // Index 3 must be foreign cash. CCommLib answers InvalidInputTooMuchData on Euro-80,
            // and the form must show its own unsupported-payment text instead, leaving the receipt
            // Opened.
            Click("v_btnSendPayment");
            CollectionAssert.AreEqual(new[] { "Zvolený typ platby nie je podporovaný pripojenou verziou pokladnice." }, messages);
            Assert.AreEqual("Opened", Status());
        }

        [Test]
        public void PayOutRestFinishesRefundAndShowsReference()
        {
            Open();
            Get<ComboBox>("documentTypeComboBox").SelectedIndex = 1;
            Get<TextBox>("originalReferenceNumberTextBox").Text = "O-1";
            Sell("Chlieb", "1.20", "1");
            // A refund totals −1.20, so paying a value is off. The empty payment pays it out
            // whole, and CCommLib registers it because the total is not positive.
            Assert.IsFalse(Get<Button>("v_btnSendPayment").Enabled);
            Click("v_btnSendEmptyPayment");
            StringAssert.Contains("VRÁTENIE", Printed);
            Assert.AreEqual("Registered", Status());
            Assert.AreEqual("000001", Get<TextBox>("receiptIdentifierTextBox").Text);
        }

        [Test]
        public void DuplicateReprintsLastReceipt()
        {
            Open();
            Get<CheckBox>("v_chbEndReceiptOnSale").Checked = true;
            Sell("Chlieb", "1.20", "1");
            // PD reprints the stored lines of the last registered receipt below a DUPLIKÁT header.
            Click("v_btnDuplicate");
            StringAssert.Contains("*** DUPLIKÁT ***\nPOKLADNIČNÝ DOKLAD", Printed.Replace("\r", ""));
        }

        [Test]
        public void VoidCancelsOpenReceipt()
        {
            Open();
            Sell("Chlieb", "1.20", "1");
            // Void must be accepted while nothing is paid, and the settings must unlock
            // afterwards.
            Click("v_btnReceiptVoid");
            StringAssert.Contains("*** DOKLAD ANULOVANÝ ***", Printed);
            Assert.AreEqual("Voided", Status());
            Assert.IsTrue(Get<GroupBox>("v_grpConfig").Enabled);
        }

        [Test]
        public void DailyClosingRunsOnlyAfterYesAndResetsTotals()
        {
            Open();
            Get<CheckBox>("v_chbEndReceiptOnSale").Checked = true;
            // At 23 %, the tax is round(1.23 × 23 / 123, 2) = 0.23 and the base is 1.23 − 0.23 =
            // 1.00, as in the expected report.
            Sell("Chlieb", "1.23", "1");
            // No must skip the closing. The second Yes must show 0 receipts because the first Z
            // report reset the totals.
            Click("v_btnReport", DialogResult.No);
            StringAssert.DoesNotContain("UZÁVIERKA", Printed);
            Click("v_btnReport", DialogResult.Yes);
            Click("v_btnReport", DialogResult.Yes);
            StringAssert.Contains("UZÁVIERKA Z č. 1\nPočet dokladov: 1\nDPH A    23 %  základ       1.00  daň     0.23\nHotovosť                                        1.23\nUZÁVIERKA Z č. 2\nPočet dokladov: 0\n", Printed.Replace("\r", ""));
        }

        [Test]
        public void StatusMappingDrivesSaleState()
        {
            Open();
            Sell("Chlieb", "1", "1");
            // saleState is a private enum field, compared through its name.
            Assert.AreEqual("Items", Get<object>("saleState").ToString());
            Click("getCashRegisterStateButton");
            // A state query during an open receipt must keep duplicate disabled. After a payment
            // covering the total, the state must be NoSale and duplicate enabled.
            Assert.IsFalse(Get<Button>("v_btnDuplicate").Enabled);
            Get<TextBox>("v_ePaymentValue").Text = "1";
            Click("v_btnSendPayment");
            Assert.AreEqual("NoSale", Get<object>("saleState").ToString());
            Assert.IsTrue(Get<Button>("v_btnDuplicate").Enabled);
        }

        [Test]
        public void ClearAndInputChecksNormaliseAndColourFields()
        {
            Open();
            Get<TextBox>("v_eUnitPrice").Text = "1.005";
            // Leaving the price field must round 1.005 up to 1.01; rounding to even would give
            // 1.00.
            Call("UnitPrice_Leave", null, EventArgs.Empty);
            Assert.AreEqual("1.01", Get<TextBox>("v_eUnitPrice").Text);
            Get<TextBox>("v_eQuantity").Text = "2*1.5";
            Call("Quantity_Leave", null, EventArgs.Empty);
            // Leaving the quantity field must put spaces around the operator.
            Assert.AreEqual("2 * 1.5", Get<TextBox>("v_eQuantity").Text);
            Get<TextBox>("v_eItemName").Text = "Chlieb";
            Get<ComboBox>("v_cbVatIndex").SelectedIndex = 0;
            Assert.IsTrue(Get<Button>("sellItemButton").Enabled);

            // Each value must be refused: an operator with no second number, just over the 10000
            // accepted below, too small a quantity, and a negative one.
            foreach (string quantity in new[] { "3/", "10000.001", "0.0004", "-1" })
            {
                Get<TextBox>("v_eQuantity").Text = quantity;
                Assert.AreEqual(Color.LightPink, Get<TextBox>("v_eQuantity").BackColor, quantity);
                Assert.IsFalse(Get<Button>("sellItemButton").Enabled, quantity);
            }
            Get<TextBox>("v_eQuantity").Text = "10000";
            Assert.IsTrue(Get<Button>("sellItemButton").Enabled);
            // An underscore in the name must mark the field invalid.
            Get<TextBox>("v_eItemName").Text = "Chlieb_";
            Assert.AreEqual(Color.LightPink, Get<TextBox>("v_eItemName").BackColor);

            // Clear must empty the three item fields, which disables selling again.
            Click("v_btnClear");
            Assert.AreEqual("", Get<TextBox>("v_eItemName").Text + Get<TextBox>("v_eUnitPrice").Text + Get<TextBox>("v_eQuantity").Text);
            Assert.IsFalse(Get<Button>("sellItemButton").Enabled);
        }

        [Test]
        public void RegisterErrorIsShownAndFormStaysUsable()
        {
            Open();
            // CCommLib refuses PD before any registered receipt. The form must show the library's
            // text for that code and stay usable for the next sale.
            Click("v_btnDuplicate");
            CollectionAssert.AreEqual(new[] { "Operáciu nie je možné v tomto stave pokladnice vykonať." }, messages);
            Assert.IsTrue(form.Enabled);
            Sell("Chlieb", "1.20", "1");
            Assert.AreEqual("Opened", Status());
        }

        [Test]
        public void ComComparerOrdersNumbersByValue()
        {
            // Prefixes are compared ordinally ignoring case, so '/' sorts before 'C' and ttyS
            // before ttyUSB. Trailing digits compare by value: 2 before 10.
            string[] ports = { "COM10", "/dev/ttyS10", "COM2", "/dev/ttyUSB0", "/dev/ttyS2", "COM1" };
            Array.Sort(ports, new ComComparer());
            CollectionAssert.AreEqual(new[] { "/dev/ttyS2", "/dev/ttyS10", "/dev/ttyUSB0", "COM1", "COM2", "COM10" }, ports);
        }

        [Test]
        public void SplitCfgStrSplitsAtFirstEquals()
        {
            // Only the first '=' splits, so the value keeps its own '='; both parts are trimmed.
            string line = " Host = a=b ";
            Assert.AreEqual("Host", TxtUtil.SplitCfgStr(ref line));
            Assert.AreEqual("a=b", line);
            line = "no separator";
            Assert.AreEqual("", TxtUtil.SplitCfgStr(ref line));
        }
    }
}
