/*
 * Runs a desktop dialog that drives a fiscal cash register through the `ecr` library object.
 * Defining CODE_ANALYSIS keeps the SuppressMessage attributes in the build. Most button handlers
 * follow the same order: disable the form, connect, open a receipt, send tab-separated receipt
 * commands, read the register's status to update `saleState` and the control enablement, then
 * close the receipt and disconnect in finally blocks. Every edit of an input field reruns the
 * validators, which colour bad fields pink and enable or disable the sale buttons. Settings are
 * read from a config file when the form loads and written back when it closes.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using Telbetec.ElcommLib;
using Telbetec.Utils;

namespace Telbetec.FlexyMiniRegister
{
    internal sealed class FlexyMiniRegisterDlg : Form
    {
        /// <summary>
        /// These values are indexes into customerTypeComboBox in the order of its items. They are
        /// used as switch cases by both SendAdvancedCommands and ValidateCustomerNumber, so
        /// reordering the combo items would change which command and pattern is used.
        /// </summary>
        private const int customerTypeIco = 0;
        private const int customerTypeIcdph = 1;
        private const int customerTypeDic = 2;
        private const int customerTypeOther = 3;

        /// <summary>
        /// These values are indexes into documentTypeComboBox.
        /// DocumentTypeComboBox_SelectedIndexChanged treats every index above the sale index as a
        /// document that needs an original reference number.
        /// </summary>
        private const int documentTypeSale = 0;
        private const int documentTypeRefund = 1;
        private const int documentTypeCorrection = 2;

        /// <summary>
        /// No sign and no group separators are allowed, so text such as "-5" or "1 000" fails to
        /// parse. Only the decimal separator of the culture being tried is accepted.
        /// </summary>
        private const NumberStyles valueNumberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint;

        private const int priceDecimalCount = 2;
        private const int quantityDecimalCount = 3;

        /// <summary>
        /// The decimal constructor takes the low, mid and high words, the sign and the scale. With
        /// scale 2, 1 becomes 0.01 and 99999999 becomes 999999.99, which are the inclusive price
        /// bounds.
        /// </summary>
        private static readonly decimal minimalPrice = new decimal(1, 0, 0, false, priceDecimalCount);
        private static readonly decimal maximalPrice = new decimal(99999999, 0, 0, false, priceDecimalCount);

        /// <summary>
        /// Quantities range from 0.001, which is 1 at scale 3, up to 10000.
        /// </summary>
        private static readonly decimal minimalQuantityValue = new decimal(1, 0, 0, false, quantityDecimalCount);
        private static readonly decimal maximalQuantityValue = new decimal(10000);

        /// <summary>
        /// Created in the Load handler and released in Dispose. Each operation opens and closes its
        /// own connection through Connect and Disconnect.
        /// </summary>
        private CCommLib ecr;
        /// <summary>
        /// Kept parallel to the items of v_cbEcrType, so a combo index also indexes the matching
        /// register id here.
        /// </summary>
        private List<eCashRegisterUID> ecrTypes;

        /// <summary>
        /// Shared across handlers. It is NoSale until BR starts a receipt, Items while items are
        /// being added, and Payment once a payment command has been sent. GetAndSetReceiptState
        /// overwrites it from the register status.
        /// </summary>
        private SaleState saleState;
        /// <summary>
        /// The reference read right after BR. UpdateReferenceId shows a reference only when it
        /// differs from this value, so the identifier box is filled only once the register reports
        /// a new reference.
        /// </summary>
        private string previousReceiptReferenceId;

        private IContainer components = null;
        private Button sellItemButton;
        private Label v_lItemName;
        private Label v_lUnitPrice;
        private TextBox v_eItemName;
        private TextBox v_eUnitPrice;
        private ComboBox v_cbPort;
        private Label v_lPort;
        private ComboBox v_cbPaymentType;
        private GroupBox v_grpConfig;
        private ComboBox v_cbEcrType;
        private Label v_lEcrType;
        private GroupBox v_grpItem;
        private GroupBox v_grpPayments;
        private Button v_btnClear;
        private Label v_lPaymentValue;
        private TextBox v_ePaymentValue;
        private Button v_btnSendPayment;
        private GroupBox v_grpOtherFunctions;
        private Button v_btnReceiptVoid;
        private Button v_btnDuplicate;
        private Button v_btnReport;
        private CheckBox v_chbClearDataAfterSend;
        private Button v_btnSendEmptyPayment;
        private ComboBox v_cbVatIndex;
        private Label v_lQuantity;
        private Label v_lVatIndex;
        private TextBox v_eQuantity;
        private CheckBox v_chbReturnablePack;
        private CheckBox v_chbEndReceiptOnSale;
        private RadioButton v_chbEthernet;
        private RadioButton v_chbUSB;
        private TextBox v_tbHostAddress;
        private Label v_lHostAddress;
        private GroupBox saleGroupBox;
        private Button getCashRegisterStateButton;
        private CheckBox customerCheckBox;
        private GroupBox customerGroupBox;
        private TextBox customerIdentTextBox;
        private ComboBox customerTypeComboBox;
        private CheckBox paragonCheckBox;
        private GroupBox paragonGroupBox;
        private Label paragonTimeLabel;
        private DateTimePicker paragonTimePicker;
        private Label paragonDateLabel;
        private Label paragonNumberLabel;
        private TextBox paragonNumberTextBox;
        private DateTimePicker paragonDatePicker;
        private Label documentTypeLabel;
        private ComboBox documentTypeComboBox;
        private CheckBox trainingModeCheckBox;
        private TextBox originalReferenceNumberTextBox;
        private Label originalReferenceNumberLabel;
        private Button repurchaseContainerButton;
        private Label receiptIdentifierLabel;
        private TextBox receiptIdentifierTextBox;
        private ComboBox v_cbReturnableVat;

        /// <summary>
        /// Only builds the controls. The library, the register list and the config are set up in
        /// the Load handler.
        /// </summary>
        internal FlexyMiniRegisterDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Besides the designer container, this also disposes the register library created in Load.
        /// Both null checks cover a form closed before Load ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (ecr != null)
                {
                    ecr.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order matters here. UpdateState fills the port list before LoadConfig, so a saved
        /// PORT entry can be matched. `ecr` must exist before InitialiseCashRegisters queries it.
        /// The final ItemParamChanged call paints the initial validation state.
        /// </summary>
        private void FlexyMiniRegister_Load(object sender, EventArgs e)
        {
            UpdateState();
            SetEthernetState(false);

            documentTypeComboBox.SelectedIndex = documentTypeSale;

            // Each VatInfo pairs the level number sent to the register with a reason code. Several
            // entries share level 3 and differ only in the reason, which SendItemCmd sends as a
            // separate field. The combo shows Description through ToString.
            v_cbVatIndex.Items.Clear();
            v_cbVatIndex.Items.Add(new VatInfo(1, "A - 23 %"));
            v_cbVatIndex.Items.Add(new VatInfo(2, "B - 5 %"));
            v_cbVatIndex.Items.Add(new VatInfo(6, "F - 19 %"));
            v_cbVatIndex.Items.Add(new VatInfo(3, "C - 0 %", 0));
            v_cbVatIndex.Items.Add(new VatInfo(3, "Prenesená daň.povinnosť: C - 0 %", 1));
            v_cbVatIndex.Items.Add(new VatInfo(3, "Oslobodené od dane: C - 0 %", 2));
            v_cbVatIndex.Items.Add(new VatInfo(3, "Cestovné kancelárie: C - 0 %", 3));
            v_cbVatIndex.Items.Add(new VatInfo(3, "Použitý tovar C - 0 %", 4));
            v_cbVatIndex.Items.Add(new VatInfo(3, "Umelecké diela C - 0 %", 5));
            v_cbVatIndex.Items.Add(new VatInfo(3, "Zberateľstvo/starožitnosti C - 0 %", 6));
            v_cbVatIndex.Items.Add(new VatInfo(7, "G - 20 %"));
            v_cbVatIndex.Items.Add(new VatInfo(8, "H - 10 %"));

            // The returnable-container list holds one entry and is preselected. CurrentVatLevel
            // therefore has a value whenever the returnable checkbox is ticked.
            v_cbReturnableVat.Items.Clear();
            v_cbReturnableVat.Items.Add(new VatInfo(5, "E - Vratný obal"));
            v_cbReturnableVat.SelectedIndex = 0;

            v_cbPaymentType.SelectedIndex = 0;
            // Payments stay disabled until the register reports an open receipt, or until the
            // auto-end option is ticked.
            v_grpPayments.Enabled = false;

            ecr = new CCommLib();
            eGRetVal retVal = ecr.Initialize("SK");
            // If initialization fails, the library's error text is shown, the application is
            // asked to exit and loading stops.
            if (ecr.GetErrorLevel(retVal) != eGRetVal.NoError)
            {
                DisplayError(retVal);
                Application.Exit();
                return;
            }

            InitialiseCashRegisters();
            LoadConfig();

            ItemParamChanged(sender, e);
        }

        /// <summary>
        /// Asks the library for register names by index, starting at 1, until a call fails. Each
        /// name goes into the combo and each id into ecrTypes in the same order, so the indexes
        /// match. The list capacity of 5 is only an initial size.
        /// </summary>
        private void InitialiseCashRegisters()
        {
            v_cbEcrType.Items.Clear();
            ecrTypes = new List<eCashRegisterUID>(5);

            int idx = 1;
            while (true)
            {
                eCashRegisterUID uid;
                string ecrName;
                if (ecr.GetCashRegisterName(idx, out uid, out ecrName) != eGRetVal.NoError)
                {
                    break;
                }

                v_cbEcrType.Items.Add(ecrName);
                ecrTypes.Add(uid);
                idx++;
            }

            // With no supported register there is nothing to drive, so an error is shown and the
            // application exits.
            if (v_cbEcrType.Items.Count <= 0)
            {
                DisplayError("Nie je podporovaná žiadna pokladnica!");
                Application.Exit();
                return;
            }

            // Selecting index 0 fires SelectedIndexChanged, which shows or hides the Ethernet
            // controls for that register type. ecrTypes is already filled at that point.
            v_cbEcrType.SelectedIndex = 0;
        }

        /// <summary>
        /// Rescans the serial ports and keeps the previous port selected if it is still present. If
        /// it is gone, or nothing was selected, the first port is chosen. The item and
        /// other-function groups are enabled only when a host address (Ethernet) or a port (serial)
        /// is available. The form and the config group are re-enabled unconditionally.
        /// </summary>
        private void UpdateState()
        {
            object tmpPort = v_cbPort.SelectedItem;
            v_cbPort.Items.Clear();
            v_cbPort.Items.AddRange(GetSerialPortList());

            if (v_cbPort.Items.Count > 0)
            {
                v_cbPort.SelectedItem = tmpPort;
                if (v_cbPort.SelectedIndex < 0)
                {
                    v_cbPort.SelectedIndex = 0;
                }
            }

            bool enableButton;
            if (IsEthernet)
            {
                enableButton = !String.IsNullOrEmpty(v_tbHostAddress.Text);
            }
            else
            {
                enableButton = v_cbPort.SelectedIndex >= 0;
            }
            v_grpItem.Enabled = enableButton;
            v_grpOtherFunctions.Enabled = enableButton;
            Enabled = true;
            v_grpConfig.Enabled = true;
        }

        /// <summary>
        /// Ethernet counts only while its radio button is visible, which happens only for register
        /// types that support it. A saved Ethernet=1 has no effect for other types.
        /// </summary>
        private bool IsEthernet
        {
            get
            {
                return v_chbEthernet.Visible && v_chbEthernet.Checked;
            }
        }

        /// <summary>
        /// Port names are sorted with ComComparer before they are shown. An empty array is returned
        /// as is.
        /// </summary>
        private static string[] GetSerialPortList()
        {
            string[] serialPortList = SerialPort.GetPortNames();

            if (serialPortList.Length != 0)
            {
                ComComparer serialPortComparer = new ComComparer();
                Array.Sort(serialPortList, serialPortComparer);
            }

            return serialPortList;
        }

        /// <summary>
        /// `false` is used before talking to the register and `true` afterwards. Disabling the form
        /// also makes every child report Enabled as false. Re-enabling runs the training-mode
        /// handler, which recomputes the customer and paragon checkboxes, and their EnabledChanged
        /// handlers restore the group boxes. DoEvents lets pending paint messages run before the
        /// blocking call to the register.
        /// </summary>
        private void SetState(bool state)
        {
            if (state)
            {
                TrainingModeCheckBox_CheckedChanged(this, EventArgs.Empty);

                Invalidate();
            }
            else
            {
                paragonGroupBox.Enabled = false;
                customerGroupBox.Enabled = false;
            }

            Application.DoEvents();
            Enabled = state;
        }

        private void Connect()
        {
            if (v_cbEcrType.SelectedIndex < 0)
            {
                return;
            }

            eCashRegisterUID ecrType = ecrTypes[v_cbEcrType.SelectedIndex];
            eGRetVal retVal = ecr.SetActiveCashRegister(ecrType);
            if (ecr.GetErrorLevel(retVal) != eGRetVal.NoError)
            {
                throw new CommException(retVal, "SetECR", ecr);
            }

            string prefix = string.Empty;
            string devicePort = string.Empty;
            string deviceAddress;

            if (IsEthernet)
            {
                prefix = "TCP://";
                deviceAddress = v_tbHostAddress.Text;

                if (deviceAddress.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    deviceAddress = deviceAddress.Remove(0, prefix.Length);
                }
            }
            else
            {
                deviceAddress = v_cbPort.Text;
                devicePort = ":38400,n,8,1";
            }

            // Trimming happens after the prefix is stripped, so an address made only of spaces
            // counts as empty and raises the matching error below.
            deviceAddress = deviceAddress.Trim();

            if (string.IsNullOrEmpty(deviceAddress))
            {
                if (IsEthernet)
                {
                    throw new InvalidOperationException("Nie je nastavená platná adresa zariadenia!");
                }
                else
                {
                    throw new InvalidOperationException("Nie je nastavený komunikačný port!");
                }
            }

            deviceAddress = prefix + deviceAddress + devicePort;

            retVal = ecr.SetConfigValue("port", deviceAddress);
            if (ecr.GetErrorLevel(retVal) != eGRetVal.NoError)
            {
                throw new CommException(retVal, "Set port", ecr);
            }

            retVal = ecr.Connect(null, null);
            if (ecr.GetErrorLevel(retVal) != eGRetVal.NoError)
            {
                throw new CommException(retVal, "CONNECT", ecr);
            }
        }

        /// <summary>
        /// The result of Disconnect is ignored.
        /// </summary>
        private void Disconnect()
        {
            ecr.Disconnect();
        }

        /// <summary>
        /// Maps the selected document type to "sale", "refund" or "correction". An unknown index
        /// returns without opening a receipt. Training mode opens the receipt with "training"
        /// instead of "registration".
        /// </summary>
        private void OpenReceipt()
        {
            eGRetVal retval;
            string documentType;

            switch (documentTypeComboBox.SelectedIndex)
            {
            case documentTypeSale:
                documentType = "sale";
                break;
            case documentTypeRefund:
                documentType = "refund";
                break;
            case documentTypeCorrection:
                documentType = "correction";
                break;
            default:
                return;
            }

            if (trainingModeCheckBox.Checked)
            {
                retval = ecr.OpenReceipt("training", documentType);
            }
            else
            {
                retval = ecr.OpenReceipt("registration", documentType);
            }

            if (ecr.GetErrorLevel(retval) != eGRetVal.NoError)
            {
                throw new CommException(retval, "OpenReceipt", ecr);
            }
        }

        /// <summary>
        /// Called from finally blocks, so it runs even after a failed command. Its result is
        /// discarded so that it cannot hide the original exception.
        /// </summary>
        private void CloseReceipt()
        {
            ecr.CloseReceipt();
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed unless
        /// THROW_CLOSE_EXCEPTION is defined.
        /// </summary>
        [Conditional("THROW_CLOSE_EXCEPTION")]
        private void TestCloseResult(eGRetVal result, string function)
        {
            if (ecr.GetErrorLevel(result) != eGRetVal.NoError)
            {
                throw new CommException(result, function, ecr);
            }
        }

        /// <summary>
        /// The command name goes into the exception, which lets CommException.GetMessage pick a
        /// special message for "PV".
        /// </summary>
        private void SendReceiptCmd(string command, string data)
        {
            eGRetVal retVal = ecr.ReceiptCommand(command, data);
            if (ecr.GetErrorLevel(retVal) != eGRetVal.NoError)
            {
                throw new CommException(retVal, command, ecr);
            }
        }

        /// <summary>
        /// Builds a tab-separated item line in the form name, price, VAT level, reason, then
        /// optionally the quantity, an operator and a second quantity. For example, name "Bread",
        /// price 1.20, the first VAT entry and quantity "2 * 3" give "Bread\t1.20\t1\t0\t2\t*\t3".
        /// If the price or a quantity part does not parse within range, the method returns without
        /// sending anything. The `price` variable is reused for the quantities.
        /// </summary>
        private void SendItemCmd(string command)
        {
            StringBuilder itemParams = new StringBuilder(100);
            // name
            itemParams.Append(v_eItemName.Text);

            itemParams.Append('\t');
            // price
            decimal price;
            if (!TryGetNumber(v_eUnitPrice.Text, decimal.Zero, maximalPrice, priceDecimalCount, out price))
            {
                return;
            }
            
            VatInfo? vatLevel = CurrentVatLevel;
            if (!vatLevel.HasValue)
            {
                return;
            }

            // Invariant formatting always sends a dot as the decimal separator, whatever culture
            // the user typed in.
            itemParams.Append(price.ToString(CultureInfo.InvariantCulture));
            itemParams.Append('\t');
            // vat
            itemParams.Append(vatLevel.Value.Level);
            itemParams.Append('\t');
            // reason
            itemParams.Append(vatLevel.Value.Reason);
            
            string quantityString1;
            char operation;
            string quantityString2;
            // An empty quantity sends the item without any quantity fields.
            if (!TrySplitQuantity(v_eQuantity.Text, out quantityString1, out operation, out quantityString2))
            {
                SendReceiptCmd(command, itemParams.ToString());
                return;
            }

            itemParams.Append('\t');
            // quanitiy
            if (!TryGetNumber(quantityString1, decimal.Zero, maximalQuantityValue, quantityDecimalCount, out price))
            {
                return;
            }
            itemParams.Append(price.ToString(CultureInfo.InvariantCulture));
            
            // `operation` is '\0' when the quantity has no '*' or '/', and then only one quantity
            // is sent.
            if (operation != 0) // operation
            {
                itemParams.Append('\t');
                itemParams.Append(operation);
                itemParams.Append('\t');
                // quantity2
                if (!TryGetNumber(quantityString2, decimal.Zero, maximalQuantityValue, quantityDecimalCount, out price))
                {
                    return;
                }
                itemParams.Append(price.ToString(CultureInfo.InvariantCulture));
            }

            SendReceiptCmd(command, itemParams.ToString());
        }

        /// <summary>
        /// Turns a library error code into the library's own message text before showing it.
        /// </summary>
        private void DisplayError(eGRetVal errorCode)
        {
            string message;
            ecr.GetErrorText(errorCode, out message);

            DisplayError(message);
        }

        private void DisplayError(string message)
        {
            MessageBox.Show(this, message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Handles both the sell button and the container-buyback button, and the sender decides
        /// which one applies. The checkbox and text-box Enabled states are read before
        /// SetState(false), because disabling the form makes every child report Enabled as false.
        /// </summary>
        private void SellItem(object sender, EventArgs e)
        {
            receiptIdentifierTextBox.Text = "";

            bool repurchaseContainer = sender == repurchaseContainerButton;
            if (AbortAfterSaleEndWarning(repurchaseContainer))
            {
                return;
            }

            bool customerEnabled = customerCheckBox.Enabled && customerCheckBox.Checked;
            bool paragonEnabled = paragonCheckBox.Enabled && paragonCheckBox.Checked;

            bool originalReferenceNumberWillBeProcessed = originalReferenceNumberTextBox.Enabled;

            SetState(false);
            try
            {
                Connect();
                try
                {
                    OpenReceipt();
                    try
                    {
                        // Only the first item of a receipt starts it with BR. Refund and
                        // correction documents pass the original reference number, and a sale
                        // passes none. The reference is read before any item so that
                        // UpdateReferenceId can later tell whether it changed. Paragon and
                        // customer data are sent next, once per receipt.
                        if (saleState == SaleState.NoSale)
                        {
                            if (originalReferenceNumberWillBeProcessed)
                            {
                                SendReceiptCmd("BR", originalReferenceNumberTextBox.Text);
                            }
                            else
                            {
                                SendReceiptCmd("BR", null);
                            }

                            previousReceiptReferenceId = GetReceiptInfo(@"FiscalInfo\Reference_ID");
                            saleState = SaleState.Items;
                            SendAdvancedCommands(customerEnabled, paragonEnabled);
                        }

                        // A normal item uses SI. A returnable container uses RC when bought back
                        // and SC when sold.
                        if (!v_chbReturnablePack.Checked)
                        {
                            SendItemCmd("SI");
                        }
                        else
                        {
                            if (repurchaseContainer)
                            {
                                SendItemCmd("RC");
                            }
                            else
                            {
                                SendItemCmd("SC");
                            }
                        }

                        // With auto-end ticked, the remaining amount is paid at once with the
                        // selected payment type.
                        if (v_chbEndReceiptOnSale.Checked)
                        {
                            PayOutReceipt();
                        }

                        GetAndSetReceiptState(false);
                        ClearItemData();
                    }
                    finally
                    {
                        CloseReceipt();
                    }
                }
                catch (CommException ex)
                {
                    // When the register refuses the operation, its status is reread so the
                    // controls match the register before the error propagates to the outer catch
                    // and is shown.
                    if (ex.ErrorCode == eGRetVal.ReceiptError_OperationNotPossible)
                    {
                        GetAndSetReceiptState(false);
                    }
                    throw;
                }
                finally
                {
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
            // Runs after both success and a caught error, so the form is always re-enabled.
            SetState(true);
        }

        /// <summary>
        /// The paragon line is the number, the date as ddMMyyyy and the time as HHmm, for example
        /// "12\t&lt;8 digits&gt;\t1405" for 14:05. The customer line is the type code, a tab and
        /// the identifier.
        /// </summary>
        private void SendAdvancedCommands(bool customerEnabled, bool paragonEnabled)
        {
            if (paragonEnabled)
            {
                SendReceiptCmd("PAR", paragonNumberTextBox.Text + '\t' + paragonDatePicker.Value.ToString("ddMMyyyy", CultureInfo.InvariantCulture) + '\t' + paragonTimePicker.Value.ToString("HHmm", CultureInfo.InvariantCulture));
            }

            if (customerEnabled)
            {
                string customerCmd;

                switch (customerTypeComboBox.SelectedIndex)
                {
                case customerTypeIco:
                    customerCmd = "ICO";
                    break;
                case customerTypeIcdph:
                    customerCmd = "ICDPH";
                    break;
                case customerTypeDic:
                    customerCmd = "DIC";
                    break;
                case customerTypeOther:
                    customerCmd = "INE";
                    break;
                // An unknown customer type sends no customer command.
                default:
                    return;
                }
                SendReceiptCmd("CUST", customerCmd + "\t" + customerIdentTextBox.Text);
            }
        }

        /// <summary>
        /// Returns true when the action should be abandoned. A warning is shown only if
        /// MiniRegCfg.WarningRefundMode is set and auto-end is ticked. Answering Yes continues, and
        /// any other answer aborts. An unknown document type aborts without asking.
        /// </summary>
        private bool AbortAfterSaleEndWarning(bool repurchaseContainer)
        {
            if (!MiniRegCfg.WarningRefundMode || !v_chbEndReceiptOnSale.Checked)
            {
                return false;
            }

            string message;
            string caption;

            if (repurchaseContainer)
            {
                message = "Výkup vratného obalu vykoná automaticky aj ukončenie platbou.\n\nNaozaj chcete pokračovať?";
                caption = "Výkup obalu";
            }
            else
            {
                switch (documentTypeComboBox.SelectedIndex)
                {
                case documentTypeSale:
                    message = "Predaj položky vykoná automaticky aj ukončenie platbou.\n\nNaozaj chcete pokračovať?";
                    caption = "Predaj položky";
                    break;
                case documentTypeRefund:
                    message = "Vrátenie položky vykoná automaticky aj ukončenie platbou.\n\nNaozaj chcete pokračovať?";
                    caption = "Vrátenie položky";
                    break;
                case documentTypeCorrection:
                    message = "Zaúčtovanie opravy položky vykoná automaticky aj ukončenie platbou.\n\nNaozaj chcete pokračovať?";
                    caption = "Oprava predaja";
                    break;
                default:
                    return true;
                }
            }

            return (MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes);
        }

        /// <summary>
        /// Clears only the name and price when "clear after send" is ticked. The quantity and
        /// returnable flag stay for the next item.
        /// </summary>
        private void ClearItemData()
        {
            if (v_chbClearDataAfterSend.Checked)
            {
                v_eItemName.Text = "";
                v_eUnitPrice.Text = "";
            }
        }

        private  void ClearPaymentData()
        {
            if (v_chbClearDataAfterSend.Checked)
            {
                v_ePaymentValue.Text = "";
            }
        }

        /// <summary>
        /// The clear button resets every item and payment field regardless of the checkbox.
        /// Unticking the returnable flag fires ItemParamChanged again.
        /// </summary>
        private void ClearData(object sender, EventArgs e)
        {
            v_eItemName.Text = "";
            v_eQuantity.Text = "";
            v_eUnitPrice.Text = "";
            v_ePaymentValue.Text = "";
            v_chbReturnablePack.Checked = false;
        }

        /// <summary>
        /// The cases follow the order of the v_cbPaymentType items. A comma becomes a dot, so
        /// "12,50" paid by card gives "12.50\tcard", and foreign currency gives
        /// "12.50\tcash\tforeign". With typeOnly the amount is dropped. Cash then returns null, so
        /// PV is sent with no data, while the other types send only their type fields.
        /// </summary>
        private string GetPaymentData(bool typeOnly)
        {
            string value = v_ePaymentValue.Text.Replace(',', '.');
            if (typeOnly)
            {
                value = "";
            }

            switch (v_cbPaymentType.SelectedIndex)
            {
            case 0:
                if (typeOnly)
                {
                    return null;
                }
                return value + "\tcash";
            case 1:
                return value + "\tcheque";
            case 2:
                return value + "\tcard";
            case 3:
                return value + "\tcash\tforeign";
            default:
                return null;
            }
        }

        /// <summary>
        /// Sends PV with the typed amount. saleState is set to Payment before the status read. An
        /// "Opened" status then keeps Payment, because it only moves NoSale to Items, while a
        /// finished receipt resets it to NoSale.
        /// </summary>
        private void PayGivenValue(object sender, EventArgs e)
        {
            receiptIdentifierTextBox.Text = "";
            SetState(false);
            try
            {
                Connect();
                try
                {
                    OpenReceipt();
                    try
                    {
                        SendReceiptCmd("PV", GetPaymentData(false));

                        saleState = SaleState.Payment;

                        GetAndSetReceiptState(true);
                        ClearPaymentData();
                    }
                    finally
                    {
                        CloseReceipt();
                    }
                }
                finally
                {
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
            SetState(true);
        }

        /// <summary>
        /// Pays without an amount using only the payment type, then reads the status and updates
        /// the reference.
        /// </summary>
        private void PayOutReceipt()
        {
            SendReceiptCmd("PV", GetPaymentData(true));
            GetAndSetReceiptState(true);
        }

        /// <summary>
        /// PayOutReceipt already reads the status once and may reset saleState. Setting Payment
        /// afterwards and reading the status a second time leaves saleState matching the register's
        /// final status.
        /// </summary>
        private void PayAll(object sender, EventArgs e)
        {
            receiptIdentifierTextBox.Text = "";
            SetState(false);
            try
            {
                Connect();
                try
                {
                    OpenReceipt();
                    try
                    {
                        PayOutReceipt();

                        saleState = SaleState.Payment;

                        GetAndSetReceiptState(true);
                        ClearPaymentData();
                    }
                    finally
                    {
                        CloseReceipt();
                    }
                }
                finally
                {
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }

            SetState(true);
        }

        /// <summary>
        /// Sends PD inside an opened receipt and then refreshes the status without forcing a
        /// reference update.
        /// </summary>
        private void PrintDuplicate(object sender, EventArgs e)
        {
            receiptIdentifierTextBox.Text = "";
            SetState(false);

            try
            {
                Connect();
                try
                {
                    OpenReceipt();
                    try
                    {
                        SendReceiptCmd("PD", null);
                        GetAndSetReceiptState(false);
                    }
                    finally
                    {
                        CloseReceipt();
                    }
                }
                finally
                {
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }

            SetState(true);
        }

        /// <summary>
        /// Sends VR. Unlike the other handlers, this one leaves the receipt identifier box
        /// unchanged.
        /// </summary>
        private void ReceiptVoid(object sender, EventArgs e)
        {
            SetState(false);
            try
            {
                Connect();
                try
                {
                    OpenReceipt();
                    try
                    {
                        SendReceiptCmd("VR", null);
                        GetAndSetReceiptState(false);
                    }
                    finally
                    {
                        CloseReceipt();
                    }
                }
                finally
                {
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }

            SetState(true);
        }

        /// <summary>
        /// Runs the daily closing after a Yes confirmation. No receipt is opened; the report type
        /// and its tab-separated options go straight to MakeReport. A library error is shown and
        /// the connection is still closed. If Connect throws, the catch shows the message without
        /// calling Disconnect.
        /// </summary>
        private void MakeReport(object sender, EventArgs e)
        {
            receiptIdentifierTextBox.Text = "";
            if (MessageBox.Show("Naozaj vykonať uzávierku?", "Uzávierka", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            SetState(false);

            try
            {
                Connect();

                eGRetVal retVal = ecr.MakeReport("FINREPORT", "day\tmode_r\tprint\tZ_Report", "", "");
                if (ecr.GetErrorLevel(retVal) != eGRetVal.NoError)
                {
                    DisplayError(retVal);
                }
                Disconnect();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }

            SetState(true);
        }

        /// <summary>
        /// Writes key=value lines that LoadConfig reads back. FixedEcr is written only when
        /// LoadConfig set the combo's Tag, and Tag holds the inverse of Enabled, so the value read
        /// is saved unchanged. Every exception is swallowed, so a failed save never blocks closing.
        /// </summary>
        private void FlexyMiniRegister_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                using (WriteDiskTextFile cfgFile = MyFile.NewSaveCfgFile())
                {
                    if (cfgFile.OpenFile(null))
                    {
                        try
                        {
                            cfgFile.WriteToLine("EcrType=", v_cbEcrType.SelectedIndex.ToString(CultureInfo.InvariantCulture));
                            cfgFile.WriteToLine("Port=", v_cbPort.Text);
                            cfgFile.WriteToLine("Host=", v_tbHostAddress.Text);
                            cfgFile.WriteToLine("Ethernet=", v_chbEthernet.Checked ? "1" : "0");
                            cfgFile.WriteToLine("ClearAfter=", v_chbClearDataAfterSend.Checked ? "1" : "0");
                            if (Object.ReferenceEquals(v_cbEcrType.Tag, null) == false)
                            {
                                cfgFile.WriteToLine("FixedEcr=", false.Equals(v_cbEcrType.Tag) ? "0" : "1");
                            }
                            if (!String.IsNullOrEmpty(MiniRegCfg.CfgFileValue))
                            {
                                cfgFile.WriteToLine("RefundMode=", MiniRegCfg.CfgFileValue);
                            }
                        }
                        finally
                        {
                            cfgFile.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// SplitCfgStr returns the key and leaves the value in `cfgLine` through the ref parameter.
        /// Unknown keys are ignored, and numbers that fail to parse skip their line. PORT is
        /// accepted only if that port exists now. An ECRTYPE index outside the list throws, and the
        /// outer catch ends loading of the remaining lines.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                int select;
                using (ReadDiskTextFile cfgFile = MyFile.NewTextCfgFile())
                {
                    if (!cfgFile.OpenFile(null))
                    {
                        return;
                    }
                    string cfgLine;
                    while (cfgFile.ReadLine(out cfgLine))
                    {
                        switch (TxtUtil.SplitCfgStr(ref cfgLine).ToUpperInvariant())
                        {
                        case "ECRTYPE":
                            if (!Int32.TryParse(cfgLine, NumberStyles.Number, CultureInfo.InvariantCulture, out select))
                            {
                                continue;
                            }
                            v_cbEcrType.SelectedIndex = select;
                            break;
                        case "PORT":
                            if (!v_cbPort.Items.Contains(cfgLine))
                            {
                                continue;
                            }
                            v_cbPort.Text = cfgLine;
                            break;
                        case "HOST":
                            v_tbHostAddress.Text = cfgLine;
                            break;
                        case "CLEARAFTER":
                            if (!Int32.TryParse(cfgLine, NumberStyles.Number, CultureInfo.InvariantCulture, out select))
                            {
                                continue;
                            }
                            v_chbClearDataAfterSend.Checked = (select > 0);
                            break;
                        case "ETHERNET":
                            v_chbEthernet.Checked = (cfgLine == "1");
                            break;
                        case "FIXEDECR":
                            if (!Int32.TryParse(cfgLine, NumberStyles.Number, CultureInfo.InvariantCulture, out select))
                            {
                                continue;
                            }
                            // FixedEcr=1 locks the register type combo, and Tag keeps that flag so
                            // it can be saved on close.
                            v_cbEcrType.Enabled = (select == 0);
                            v_cbEcrType.Tag = !v_cbEcrType.Enabled;
                            break;
                        case "REFUNDMODE":
                            MiniRegCfg.CfgFileValue = cfgLine;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Splits a quantity like "2 * 1.5" into "2", '*' and "1.5". '*' is checked before '/', so
        /// text containing both splits at the first '*'. Text with no operator returns all of it as
        /// `first`. Empty text returns false. A trailing operator such as "3/" yields an empty
        /// `second`, which the number parser later rejects.
        /// </summary>
        private static bool TrySplitQuantity(string quantityString, out string first, out char operation, out string second)
        {
            if (String.IsNullOrEmpty(quantityString))
            {
                first = null;
                operation = '\0';
                second = null;
                return false;
            }

            if (quantityString.IndexOf('*') >= 0)
            {
                operation = '*';
            }
            else if (quantityString.IndexOf('/') >= 0)
            {
                operation = '/';
            }
            else
            {
                first = quantityString;
                operation = '\0';
                second = null;
                return true;
            }

            int operationIndex = quantityString.IndexOf(operation);

            first = quantityString.Substring(0, operationIndex).Trim();
            second = quantityString.Substring(operationIndex + 1).Trim();
            return true;
        }

        /// <summary>
        /// Holds the level number sent to the register, a reason code sent with it, and a
        /// description that ToString returns for display in the combo.
        /// </summary>
        private readonly struct VatInfo
        {
            public VatInfo(int level, string description) : this(level, description, 0)
            {
            }

            public VatInfo(int level, string description, int reason)
            {
                Level = level;
                Description = description;
                Reason = reason;
            }

            public string Description { get; }
            public int Level { get; }
            public int Reason { get; }

            public override string ToString()
            {
                return Description;
            }
        }

        /// <summary>
        /// Reads the combo that matches the returnable checkbox. `as VatInfo?` returns null when
        /// nothing is selected.
        /// </summary>
        private VatInfo? CurrentVatLevel
        {
            get
            {
                if (v_chbReturnablePack.Checked)
                {
                    return v_cbReturnableVat.SelectedItem as VatInfo?;
                }
                else
                {
                    return v_cbVatIndex.SelectedItem as VatInfo?;
                }
            }
        }

        /// <summary>
        /// The non-short-circuit `&amp;` makes every validator run, so each one colours its own
        /// field even after an earlier failure. Selling is allowed only with a valid name, price,
        /// quantity, VAT entry, customer and paragon data, and outside the Payment state. Buyback
        /// is also limited to returnable items on a sale document.
        /// </summary>
        private void ItemParamChanged(object sender, EventArgs e)
        {
            // The trimmed name must be 1 to 42 characters long and use only letters, digits,
            // spaces, a few punctuation marks and the listed accented letters. This matches the
            // 42-character limit of the text box.
            const string namePattern = @"^[ A-Za-z0-9\.\?!\-+/*ŠŚŤŽŹšśťžźŁĄŞŻłąşĽľżŔÁÂĂÄĹĆÇČÉĘËĚÍÎĎĐŃŇÓÔŐÖŘŮÚŰÜÝŕáâăäĺćçčéęëěíîďđńňóôőöřůúűüýţ]{1,42}$";

            bool itemNameOk = ValidateText(v_eItemName, namePattern);
            bool unitPriceOk = ValidateNumber(v_eUnitPrice, minimalPrice, maximalPrice, priceDecimalCount);
            bool quantityOk = ValidateQuantity(v_eQuantity);
            bool customerNumberOk = ValidateCustomerNumber();
            bool paragonOk = ValidateParagonValues();

            bool vatLevelSelected = CurrentVatLevel != null || v_chbReturnablePack.Checked;

            bool state = itemNameOk & unitPriceOk & quantityOk & vatLevelSelected & customerNumberOk & paragonOk & (saleState != SaleState.Payment);

            v_cbVatIndex.Visible = !v_chbReturnablePack.Checked;
            v_cbVatIndex.Enabled = !v_chbReturnablePack.Checked;

            v_cbReturnableVat.Visible = v_chbReturnablePack.Checked;
            v_cbReturnableVat.Enabled = v_chbReturnablePack.Checked;

            sellItemButton.Enabled = state;
            repurchaseContainerButton.Enabled = state & v_chbReturnablePack.Checked && (documentTypeComboBox.SelectedIndex == documentTypeSale);
        }

        /// <summary>
        /// The customer ID is checked only while the customer option is ticked and enabled.
        /// Patterns by type: exactly 8 digits, "SK" plus 8 to 10 digits, exactly 10 digits, or 1 to
        /// 50 letters and digits. For example, "SK1234567890" passes and "SK1234567" fails.
        /// </summary>
        private bool ValidateCustomerNumber()
        {
            if (!customerCheckBox.Checked || !customerCheckBox.Enabled)
            {
                customerIdentTextBox.BackColor = Color.Empty;
                return true;
            }

            string pattern;
            switch (customerTypeComboBox.SelectedIndex)
            {
            case customerTypeIco:
                pattern = @"^[0-9]{8}$";
                break;
            case customerTypeIcdph:
                pattern = @"^SK[0-9]{8,10}$";
                break;
            case customerTypeDic:
                pattern = @"^[0-9]{10}$";
                break;
            case customerTypeOther:
                pattern = @"^[A-Za-z0-9]{1,50}$";
                break;
            default:
                customerIdentTextBox.BackColor = Color.LightPink;
                return false;
            }

            if (System.Text.RegularExpressions.Regex.IsMatch(customerIdentTextBox.Text, pattern))
            {
                customerIdentTextBox.BackColor = Color.Empty;
                return true;
            }
            else
            {
                customerIdentTextBox.BackColor = Color.LightPink;
                return false;
            }
        }

        /// <summary>
        /// NumberStyles.None allows digits only, so " 12", "+5" and "0" all fail. Ten nines fit the
        /// box but overflow int and fail too. The paragon date plus time must also lie in the past,
        /// but that check does not colour any field.
        /// </summary>
        private bool ValidateParagonValues()
        {
            if (!paragonCheckBox.Checked || !paragonCheckBox.Enabled)
            {
                paragonNumberTextBox.BackColor = Color.Empty;
                return true;
            }

            int paragonNumber;
            if (!Int32.TryParse(paragonNumberTextBox.Text, NumberStyles.None, CultureInfo.CurrentCulture, out paragonNumber) || paragonNumber <= 0)
            {
                paragonNumberTextBox.BackColor = Color.LightPink;
                return false;
            }

            paragonNumberTextBox.BackColor = Color.Empty;
            return (paragonDatePicker.Value.Date + paragonTimePicker.Value.TimeOfDay) < DateTime.Now;
        }

        /// <summary>
        /// Parses with the current culture first and the invariant culture second, so in a
        /// decimal-comma culture both "1,5" and "1.5" are accepted. Rounding away from zero happens
        /// before the inclusive range check: 1.005 becomes 1.01, and 0.004 becomes 0, which then
        /// fails a 0.01 minimum.
        /// </summary>
        private static bool TryGetNumber(string text, decimal minimum, decimal maximum, int decimals, out decimal value)
        {
            if (!Decimal.TryParse(text, valueNumberStyle, CultureInfo.CurrentCulture, out value) && !Decimal.TryParse(text, valueNumberStyle, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            value = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            return value >= minimum && value <= maximum;
        }

        /// <summary>
        /// Paints the box pink when the number fails to parse or falls outside the range, and
        /// clears the colour otherwise.
        /// </summary>
        private static bool ValidateNumber(TextBox control, decimal minimum, decimal maximum, int decimals)
        {
            decimal value;
            if (TryGetNumber(control.Text, minimum, maximum, decimals, out value))
            {
                control.BackColor = Color.Empty;
                return true;
            }
            else
            {
                control.BackColor = Color.LightPink;
                return false;
            }
        }

        /// <summary>
        /// An empty quantity is invalid here. Each part must round to between 0.001 and 10000, and
        /// the second part is checked only when an operator is present.
        /// </summary>
        private static bool ValidateQuantity(TextBox control)
        {
            string first;
            char operation;
            string second;
            if (!TrySplitQuantity(control.Text, out first, out operation, out second))
            {
                control.BackColor = Color.LightPink;
                return false;
            }

            decimal value;
            if (!TryGetNumber(first, minimalQuantityValue, maximalQuantityValue, quantityDecimalCount, out value))
            {
                control.BackColor = Color.LightPink;
                return false;
            }

            if (operation == 0 || TryGetNumber(second, minimalQuantityValue, maximalQuantityValue, quantityDecimalCount, out value))
            {
                control.BackColor = Color.Empty;
                return true;
            }
            else
            {
                control.BackColor = Color.LightPink;
                return false;
            }
        }

        /// <summary>
        /// Matches the trimmed text, so leading or trailing spaces alone never make a name invalid.
        /// </summary>
        private static bool ValidateText(TextBox control, string pattern)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(control.Text.Trim(), pattern))
            {
                control.BackColor = Color.Empty;
                return true;
            }
            else
            {
                control.BackColor = Color.LightPink;
                return false;
            }
        }

        /// <summary>
        /// Without Ethernet support, only the port controls are shown and the USB/Ethernet radios
        /// are hidden. With support, the radios appear and the USB radio decides whether the port
        /// list or the host address box is visible.
        /// </summary>
        private void SetEthernetState(bool ethernetIsSupported)
        {
            bool usbIsChecked = v_chbUSB.Checked;

            v_lPort.Enabled = usbIsChecked || !ethernetIsSupported;
            v_lPort.Visible = usbIsChecked || !ethernetIsSupported;
            v_cbPort.Enabled = usbIsChecked || !ethernetIsSupported;
            v_cbPort.Visible = usbIsChecked || !ethernetIsSupported;
            v_lHostAddress.Enabled = ethernetIsSupported && !usbIsChecked;
            v_lHostAddress.Visible = ethernetIsSupported && !usbIsChecked;
            v_tbHostAddress.Enabled = ethernetIsSupported && !usbIsChecked;
            v_tbHostAddress.Visible = ethernetIsSupported && !usbIsChecked;
            v_chbUSB.Enabled = ethernetIsSupported;
            v_chbUSB.Visible = ethernetIsSupported;
            v_chbEthernet.Enabled = ethernetIsSupported;
            v_chbEthernet.Visible = ethernetIsSupported;
        }

        private void SetCorrectEthernetState()
        {
            SetEthernetState(CashRegisterSupportEthernet(ecrTypes[v_cbEcrType.SelectedIndex]));
        }

        /// <summary>
        /// Only these two register types report Ethernet support.
        /// </summary>
        private static bool CashRegisterSupportEthernet(eCashRegisterUID type)
        {
            if (type == eCashRegisterUID.Euro155TE ||
                type == eCashRegisterUID.Euro2100i)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Any sale state other than NoSale counts as an open receipt when the payment controls are
        /// recomputed.
        /// </summary>
        private void EndReceiptOnSale_CheckedChanged(object sender, EventArgs e)
        {
            SetPaymentControlsState(saleState != SaleState.NoSale);
        }

        /// <summary>
        /// Skips the update while no register type is selected or the type list is not built yet,
        /// because SetCorrectEthernetState indexes ecrTypes by the combo index.
        /// </summary>
        private void UsbEthernet_CheckedChanged(object sender, EventArgs e)
        {
            if (v_cbEcrType.SelectedIndex < 0 || ecrTypes == null)
            {
                return;
            }
            SetCorrectEthernetState();
            UpdateState();
        }

        private void HostAddress_TextChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// A right click on the port combo rescans the serial ports.
        /// </summary>
        private void Port_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                UpdateState();
            }
        }

        /// <summary>
        /// The paragon fields are usable only when the checkbox is both ticked and enabled and
        /// training mode is off. Because this handler is also wired to EnabledChanged, disabling
        /// the checkbox disables the group too.
        /// </summary>
        private void ParagonCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            paragonGroupBox.Enabled = paragonCheckBox.Checked && paragonCheckBox.Enabled && !trainingModeCheckBox.Checked;
            ItemParamChanged(sender, e);
        }

        /// <summary>
        /// Follows the same rule as the paragon group, and is also wired to EnabledChanged.
        /// </summary>
        private void CustomerCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            customerGroupBox.Enabled = customerCheckBox.Enabled && customerCheckBox.Checked && !trainingModeCheckBox.Checked;
            ItemParamChanged(sender, e);
        }

        /// <summary>
        /// Reads the status without opening a receipt and always updates the reference. Disconnect
        /// runs on the error path only if Connect succeeded.
        /// </summary>
        private void GetCashRegisterStateButton_Click(object sender, EventArgs e)
        {
            receiptIdentifierTextBox.Text = "";
            SetState(false);
            bool isConnected = false;
            try
            {
                Connect();
                isConnected = true;
                GetAndSetReceiptState(updateReferenceNumber: true);
                Disconnect();
            }
            catch (Exception ex)
            {
                if (isConnected)
                {
                    Disconnect();
                }
                DisplayError(ex.Message);
            }
            SetState(true);
        }

        /// <summary>
        /// Maps the register's status text to saleState and the control states. A finished receipt
        /// (Registered or Suspended) resets to NoSale and shows the reference. Rejected, voided or
        /// unknown receipts reset to NoSale without one. Opened moves NoSale to Items but keeps
        /// Payment. An empty status changes nothing and updates the reference only if asked. Any
        /// other text throws.
        /// </summary>
        private void GetAndSetReceiptState(bool updateReferenceNumber)
        {
            const string statusCode = @"FiscalInfo\status";

            string stateValue = GetReceiptInfo(statusCode);

            bool updateReferenceNumberValue;

            switch (stateValue)
            {
            case "Registered":
            case "Suspended":
                updateReferenceNumberValue = true;
                saleState = SaleState.NoSale;
                SetControlsState(false);
                break;
            case "Rejected":
            case "Voided":
            case "UserCancelled":
            case "Unknown":
                updateReferenceNumberValue = false;
                saleState = SaleState.NoSale;
                SetControlsState(false);
                break;
            case "Opened":
                updateReferenceNumberValue = false;
                if (saleState == SaleState.NoSale)
                {
                    saleState = SaleState.Items;
                }
                SetControlsState(true);
                break;
            case "":
                updateReferenceNumberValue = updateReferenceNumber;
                break;
            default:
                throw new InvalidOperationException("Nepodporovaný typ pokladnice!");
            }

            if (!updateReferenceNumberValue)
            {
                return;
            }

            UpdateReferenceId();
        }

        /// <summary>
        /// Writes the reference only when it differs from the one recorded at BR, so the box stays
        /// empty until the register reports a new reference.
        /// </summary>
        private void UpdateReferenceId()
        {
            const string referenceId = @"FiscalInfo\Reference_ID";
            string referenceIdValue = GetReceiptInfo(referenceId);

            if (referenceIdValue == previousReceiptReferenceId)
            {
                return;
            }

            receiptIdentifierTextBox.Text = referenceIdValue;
        }

        /// <summary>
        /// While a receipt is open, the config, document type, training mode, duplicate and closing
        /// controls are locked, and voiding is allowed only before payment starts. Item entry is
        /// blocked in the Payment state. Customer and paragon data are allowed only before a
        /// receipt begins.
        /// </summary>
        private void SetControlsState(bool receiptStateOpen)
        {
            bool customerAndParagonEnabled = !receiptStateOpen && !trainingModeCheckBox.Checked && saleState == SaleState.NoSale;

            customerCheckBox.Enabled = customerAndParagonEnabled;
            paragonCheckBox.Enabled = customerAndParagonEnabled;

            documentTypeComboBox.Enabled = !receiptStateOpen;
            trainingModeCheckBox.Enabled = !receiptStateOpen;
            v_grpConfig.Enabled = !receiptStateOpen;
            v_btnDuplicate.Enabled = !receiptStateOpen;
            v_btnReport.Enabled = !receiptStateOpen;

            v_btnReceiptVoid.Enabled = receiptStateOpen && saleState != SaleState.Payment;

            bool itemAndSaleInfoEnabled = saleState != SaleState.Payment;

            v_grpItem.Enabled = itemAndSaleInfoEnabled;
            sellItemButton.Enabled = itemAndSaleInfoEnabled;
            repurchaseContainerButton.Enabled = itemAndSaleInfoEnabled;
            v_chbEndReceiptOnSale.Enabled = itemAndSaleInfoEnabled;
            v_btnClear.Enabled = itemAndSaleInfoEnabled;

            SetPaymentControlsState(receiptStateOpen);
        }

        /// <summary>
        /// Amount entry is allowed only on a sale with an open receipt and no auto-end. The payment
        /// type is selectable while a receipt is open or auto-end is ticked. The pay button serves
        /// sales and the pay-out button serves refunds and corrections. For example, an open refund
        /// without auto-end enables only the pay-out button. The Tags store these results so
        /// AllowPayments can restore them.
        /// </summary>
        private void SetPaymentControlsState(bool receiptStateOpen)
        {
            bool isSale = (documentTypeComboBox.SelectedIndex == documentTypeSale);
            bool autoReceiptEnd = v_chbEndReceiptOnSale.Checked;

            bool givenValueEnabled = isSale && receiptStateOpen && !autoReceiptEnd;
            v_lPaymentValue.Enabled = givenValueEnabled;
            v_ePaymentValue.Enabled = givenValueEnabled;

            bool paymentsEnabled = receiptStateOpen || autoReceiptEnd;
            v_grpPayments.Enabled = paymentsEnabled;
            v_cbPaymentType.Enabled = paymentsEnabled;

            bool buttonsEnabled = receiptStateOpen && !autoReceiptEnd;
            v_btnSendPayment.Enabled = buttonsEnabled && isSale;
            v_btnSendEmptyPayment.Enabled = buttonsEnabled && !isSale;
            v_btnSendPayment.Tag = buttonsEnabled && isSale;
            v_btnSendEmptyPayment.Tag = buttonsEnabled && !isSale;
        }

        /// <summary>
        /// Reads a named device value. A library error becomes a CommException that carries the
        /// library text.
        /// </summary>
        private string GetReceiptInfo(string name)
        {
            eGRetVal retVal = ecr.GetDeviceInfo(name, out string data);
            if (ecr.GetErrorLevel(retVal) != eGRetVal.NoError)
            {
                throw new CommException(retVal, nameof(GetReceiptInfo), ecr);
            }
            return data;
        }

        /// <summary>
        /// Refund and correction documents enable the original reference field. This handler also
        /// runs on EnabledChanged, and the final call rechecks the buyback button, which requires a
        /// sale.
        /// </summary>
        private void DocumentTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool otherDocument = (documentTypeComboBox.SelectedIndex > documentTypeSale);
            originalReferenceNumberLabel.Enabled = otherDocument;
            originalReferenceNumberTextBox.Enabled = otherDocument;
            ItemParamChanged(sender, e);
        }

        /// <summary>
        /// Training mode and an already started sale both disable the customer and paragon options.
        /// Their EnabledChanged handlers then update the groups.
        /// </summary>
        private void TrainingModeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bool customerAndParagonEnabled = !trainingModeCheckBox.Checked && saleState == SaleState.NoSale;

            customerCheckBox.Enabled = customerAndParagonEnabled;
            paragonCheckBox.Enabled = customerAndParagonEnabled;
            ItemParamChanged(sender, e);
        }

        /// <summary>
        /// Wired to the register type combo, so changing the type updates the Ethernet controls and
        /// rescans the connection state.
        /// </summary>
        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            UsbEthernet_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Rewrites a valid price in rounded form for the current culture, so "1.005" shows as
        /// "1,01" in a decimal-comma culture. Invalid text is left as typed.
        /// </summary>
        private void UnitPrice_Leave(object sender, EventArgs e)
        {
            decimal value;
            if (!TryGetNumber(v_eUnitPrice.Text, minimalPrice, maximalPrice, priceDecimalCount, out value))
            {
                return;
            }
            v_eUnitPrice.Text = value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Normalises a valid quantity, for example "2*3" becomes "2 * 3". MaxLength is raised when
        /// the formatted text is longer than the current limit of 15. Invalid text is left
        /// unchanged.
        /// </summary>
        private void Quantity_Leave(object sender, EventArgs e)
        {
            string first;
            char operation;
            string second;
            if (!TrySplitQuantity(v_eQuantity.Text, out first, out operation, out second))
            {
                return;
            }

            decimal firstValue;
            if (!TryGetNumber(first, minimalQuantityValue, maximalQuantityValue, quantityDecimalCount, out firstValue))
            {
                return;
            }

            if (operation == 0)
            {
                v_eQuantity.Text = firstValue.ToString(CultureInfo.CurrentCulture);
                return;
            }

            decimal secondValue;
            if (!TryGetNumber(second, minimalQuantityValue, maximalQuantityValue, quantityDecimalCount, out secondValue))
            {
                return;
            }

            // Building the text this way formats both numbers in the current culture and puts
            // spaces around the operator.
            string formattedNumber = String.Format(CultureInfo.CurrentCulture, "{0} {1} {2}", firstValue, operation, secondValue);
            if (formattedNumber.Length > v_eQuantity.MaxLength)
            {
                v_eQuantity.MaxLength = formattedNumber.Length;
            }

            v_eQuantity.Text = formattedNumber;
        }

        /// <summary>
        /// Also runs when the payment type changes, because the cash rule depends on the type.
        /// Empty text is allowed. Cash (index 0) must be a multiple of 0.05: 12.35 × 20 = 247
        /// passes, while 12.32 × 20 = 246.4 fails.
        /// </summary>
        private void PaymentValue_TextChanged(object sender, EventArgs e)
        {
            string paymentValueString = v_ePaymentValue.Text;
            if (String.IsNullOrEmpty(paymentValueString))
            {
                AllowPayments();
                return;
            }

            decimal paymentValue;
            if (!TryGetNumber(paymentValueString, minimalPrice, maximalPrice, priceDecimalCount, out paymentValue))
            {
                InvalidatePayments();
                return;
            }

            bool validFiveCents = ((paymentValue * 20) % 1 == 0);
            if (v_cbPaymentType.SelectedIndex == 0 && !validFiveCents)
            {
                InvalidatePayments();
                return;
            }

            AllowPayments();
        }

        /// <summary>
        /// Restores each button from the Tag set by SetPaymentControlsState, so a valid amount
        /// cannot enable a button that the receipt state disallows.
        /// </summary>
        private void AllowPayments()
        {
            v_ePaymentValue.BackColor = Color.Empty;
            v_btnSendPayment.Enabled = true.Equals(v_btnSendPayment.Tag);
            v_btnSendEmptyPayment.Enabled = true.Equals(v_btnSendEmptyPayment.Tag);
        }

        /// <summary>
        /// The buttons are disabled only while the amount box is enabled. Leftover text in a
        /// disabled box therefore does not block the pay-out button.
        /// </summary>
        private void InvalidatePayments()
        {
            v_ePaymentValue.BackColor = Color.LightPink;
            if (v_ePaymentValue.Enabled)
            {
                v_btnSendPayment.Enabled = false;
                v_btnSendEmptyPayment.Enabled = false;
            }
        }

        /// <summary>
        /// Rewrites a valid amount in rounded form for the current culture. Invalid text is left as
        /// typed.
        /// </summary>
        private void PaymentValue_Leave(object sender, EventArgs e)
        {
            decimal value;
            if (!TryGetNumber(v_ePaymentValue.Text, minimalPrice, maximalPrice, priceDecimalCount, out value))
            {
                return;
            }
            v_ePaymentValue.Text = value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the events. Most input fields call
        /// ItemParamChanged on change. Both sale buttons share SellItem. The document type, paragon
        /// and customer controls also react to EnabledChanged. The payment type combo reruns the
        /// amount validation. The length limits set here bound what the validators ever see.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FlexyMiniRegisterDlg));
            sellItemButton = new Button();
            v_lItemName = new Label();
            v_lUnitPrice = new Label();
            v_eItemName = new TextBox();
            v_eUnitPrice = new TextBox();
            v_cbPort = new ComboBox();
            v_lPort = new Label();
            v_cbPaymentType = new ComboBox();
            v_grpConfig = new GroupBox();
            v_tbHostAddress = new TextBox();
            v_lHostAddress = new Label();
            v_chbEthernet = new RadioButton();
            v_chbUSB = new RadioButton();
            v_chbClearDataAfterSend = new CheckBox();
            v_cbEcrType = new ComboBox();
            v_lEcrType = new Label();
            v_grpItem = new GroupBox();
            v_chbReturnablePack = new CheckBox();
            v_cbVatIndex = new ComboBox();
            v_lQuantity = new Label();
            v_lVatIndex = new Label();
            v_eQuantity = new TextBox();
            v_cbReturnableVat = new ComboBox();
            v_chbEndReceiptOnSale = new CheckBox();
            v_btnClear = new Button();
            v_grpPayments = new GroupBox();
            v_btnSendEmptyPayment = new Button();
            v_btnSendPayment = new Button();
            v_lPaymentValue = new Label();
            v_ePaymentValue = new TextBox();
            v_grpOtherFunctions = new GroupBox();
            v_btnReport = new Button();
            v_btnReceiptVoid = new Button();
            v_btnDuplicate = new Button();
            saleGroupBox = new GroupBox();
            repurchaseContainerButton = new Button();
            originalReferenceNumberTextBox = new TextBox();
            originalReferenceNumberLabel = new Label();
            trainingModeCheckBox = new CheckBox();
            documentTypeComboBox = new ComboBox();
            documentTypeLabel = new Label();
            paragonCheckBox = new CheckBox();
            customerCheckBox = new CheckBox();
            getCashRegisterStateButton = new Button();
            customerGroupBox = new GroupBox();
            customerIdentTextBox = new TextBox();
            customerTypeComboBox = new ComboBox();
            paragonGroupBox = new GroupBox();
            paragonTimeLabel = new Label();
            paragonTimePicker = new DateTimePicker();
            paragonDateLabel = new Label();
            paragonNumberLabel = new Label();
            paragonNumberTextBox = new TextBox();
            paragonDatePicker = new DateTimePicker();
            receiptIdentifierLabel = new Label();
            receiptIdentifierTextBox = new TextBox();
            v_grpConfig.SuspendLayout();
            v_grpItem.SuspendLayout();
            v_grpPayments.SuspendLayout();
            v_grpOtherFunctions.SuspendLayout();
            saleGroupBox.SuspendLayout();
            customerGroupBox.SuspendLayout();
            paragonGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // sellItemButton
            // 
            sellItemButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            sellItemButton.Location = new Point(6, 358);
            sellItemButton.Name = "sellItemButton";
            sellItemButton.Size = new Size(66, 23);
            sellItemButton.TabIndex = 11;
            sellItemButton.Text = "Zaúčtovať";
            sellItemButton.UseVisualStyleBackColor = true;
            sellItemButton.Click += new EventHandler(SellItem);
            // 
            // v_lItemName
            // 
            v_lItemName.AutoSize = true;
            v_lItemName.Location = new Point(6, 16);
            v_lItemName.Name = "v_lItemName";
            v_lItemName.Size = new Size(80, 13);
            v_lItemName.TabIndex = 0;
            v_lItemName.Text = "Názov položky:";
            // 
            // v_lUnitPrice
            // 
            v_lUnitPrice.AutoSize = true;
            v_lUnitPrice.Location = new Point(6, 65);
            v_lUnitPrice.Name = "v_lUnitPrice";
            v_lUnitPrice.Size = new Size(93, 13);
            v_lUnitPrice.TabIndex = 2;
            v_lUnitPrice.Text = "Jednotková cena:";
            // 
            // v_eItemName
            // 
            v_eItemName.Location = new Point(6, 32);
            v_eItemName.MaxLength = 42;
            v_eItemName.Name = "v_eItemName";
            v_eItemName.Size = new Size(430, 20);
            v_eItemName.TabIndex = 1;
            v_eItemName.TextChanged += new EventHandler(ItemParamChanged);
            // 
            // v_eUnitPrice
            // 
            v_eUnitPrice.Location = new Point(6, 81);
            v_eUnitPrice.MaxLength = 9;
            v_eUnitPrice.Name = "v_eUnitPrice";
            v_eUnitPrice.Size = new Size(93, 20);
            v_eUnitPrice.TabIndex = 3;
            v_eUnitPrice.TextChanged += new EventHandler(ItemParamChanged);
            v_eUnitPrice.Leave += new EventHandler(UnitPrice_Leave);
            // 
            // v_cbPort
            // 
            v_cbPort.DropDownStyle = ComboBoxStyle.DropDownList;
            v_cbPort.FormattingEnabled = true;
            v_cbPort.Location = new Point(269, 33);
            v_cbPort.Name = "v_cbPort";
            v_cbPort.Size = new Size(68, 21);
            v_cbPort.TabIndex = 5;
            v_cbPort.MouseDown += new MouseEventHandler(Port_MouseDown);
            // 
            // v_lPort
            // 
            v_lPort.AutoSize = true;
            v_lPort.Location = new Point(234, 37);
            v_lPort.Name = "v_lPort";
            v_lPort.Size = new Size(29, 13);
            v_lPort.TabIndex = 4;
            v_lPort.Text = "Port:";
            // 
            // v_cbPaymentType
            // 
            v_cbPaymentType.DropDownStyle = ComboBoxStyle.DropDownList;
            v_cbPaymentType.FormattingEnabled = true;
            v_cbPaymentType.Items.AddRange(new object[] { "Hotovosť", "Šek", "Karta", "Druhá mena" });
            v_cbPaymentType.Location = new Point(113, 31);
            v_cbPaymentType.Name = "v_cbPaymentType";
            v_cbPaymentType.Size = new Size(103, 21);
            v_cbPaymentType.TabIndex = 2;
            v_cbPaymentType.SelectedIndexChanged += new EventHandler(PaymentValue_TextChanged);
            // 
            // v_grpConfig
            // 
            v_grpConfig.Controls.Add(v_tbHostAddress);
            v_grpConfig.Controls.Add(v_lHostAddress);
            v_grpConfig.Controls.Add(v_chbEthernet);
            v_grpConfig.Controls.Add(v_chbUSB);
            v_grpConfig.Controls.Add(v_chbClearDataAfterSend);
            v_grpConfig.Controls.Add(v_cbEcrType);
            v_grpConfig.Controls.Add(v_lEcrType);
            v_grpConfig.Controls.Add(v_cbPort);
            v_grpConfig.Controls.Add(v_lPort);
            v_grpConfig.Location = new Point(12, 12);
            v_grpConfig.Name = "v_grpConfig";
            v_grpConfig.Size = new Size(454, 83);
            v_grpConfig.TabIndex = 0;
            v_grpConfig.TabStop = false;
            v_grpConfig.Text = "Nastavenia";
            // 
            // v_tbHostAddress
            // 
            v_tbHostAddress.Enabled = false;
            v_tbHostAddress.Location = new Point(283, 33);
            v_tbHostAddress.MaxLength = 48;
            v_tbHostAddress.Name = "v_tbHostAddress";
            v_tbHostAddress.Size = new Size(163, 20);
            v_tbHostAddress.TabIndex = 7;
            v_tbHostAddress.Visible = false;
            v_tbHostAddress.TextChanged += new EventHandler(HostAddress_TextChanged);
            // 
            // v_lHostAddress
            // 
            v_lHostAddress.AutoSize = true;
            v_lHostAddress.Enabled = false;
            v_lHostAddress.Location = new Point(234, 36);
            v_lHostAddress.Name = "v_lHostAddress";
            v_lHostAddress.Size = new Size(43, 13);
            v_lHostAddress.TabIndex = 6;
            v_lHostAddress.Text = "Adresa:";
            v_lHostAddress.Visible = false;
            // 
            // v_chbEthernet
            // 
            v_chbEthernet.AutoSize = true;
            v_chbEthernet.Enabled = false;
            v_chbEthernet.Location = new Point(375, 14);
            v_chbEthernet.Name = "v_chbEthernet";
            v_chbEthernet.Size = new Size(65, 17);
            v_chbEthernet.TabIndex = 3;
            v_chbEthernet.Text = "Ethernet";
            v_chbEthernet.UseVisualStyleBackColor = true;
            v_chbEthernet.Visible = false;
            v_chbEthernet.CheckedChanged += new EventHandler(UsbEthernet_CheckedChanged);
            // 
            // v_chbUSB
            // 
            v_chbUSB.AutoSize = true;
            v_chbUSB.Checked = true;
            v_chbUSB.Enabled = false;
            v_chbUSB.Location = new Point(269, 14);
            v_chbUSB.Name = "v_chbUSB";
            v_chbUSB.Size = new Size(47, 17);
            v_chbUSB.TabIndex = 2;
            v_chbUSB.TabStop = true;
            v_chbUSB.Text = "USB";
            v_chbUSB.UseVisualStyleBackColor = true;
            v_chbUSB.Visible = false;
            v_chbUSB.CheckedChanged += new EventHandler(UsbEthernet_CheckedChanged);
            // 
            // v_chbClearDataAfterSend
            // 
            v_chbClearDataAfterSend.AutoSize = true;
            v_chbClearDataAfterSend.Location = new Point(248, 60);
            v_chbClearDataAfterSend.Name = "v_chbClearDataAfterSend";
            v_chbClearDataAfterSend.Size = new Size(163, 17);
            v_chbClearDataAfterSend.TabIndex = 8;
            v_chbClearDataAfterSend.Text = "Vymazať dáta po zaúčtovaní";
            v_chbClearDataAfterSend.UseVisualStyleBackColor = true;
            // 
            // v_cbEcrType
            // 
            v_cbEcrType.DropDownStyle = ComboBoxStyle.DropDownList;
            v_cbEcrType.FormattingEnabled = true;
            v_cbEcrType.Location = new Point(6, 32);
            v_cbEcrType.Name = "v_cbEcrType";
            v_cbEcrType.Size = new Size(210, 21);
            v_cbEcrType.TabIndex = 1;
            v_cbEcrType.SelectedIndexChanged += new EventHandler(SelectedIndexChanged);
            // 
            // v_lEcrType
            // 
            v_lEcrType.AutoSize = true;
            v_lEcrType.Location = new Point(6, 16);
            v_lEcrType.Name = "v_lEcrType";
            v_lEcrType.Size = new Size(83, 13);
            v_lEcrType.TabIndex = 0;
            v_lEcrType.Text = "Typ pokladnice:";
            // 
            // v_grpItem
            // 
            v_grpItem.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            v_grpItem.Controls.Add(v_chbReturnablePack);
            v_grpItem.Controls.Add(v_cbVatIndex);
            v_grpItem.Controls.Add(v_lQuantity);
            v_grpItem.Controls.Add(v_lVatIndex);
            v_grpItem.Controls.Add(v_eQuantity);
            v_grpItem.Controls.Add(v_eItemName);
            v_grpItem.Controls.Add(v_lItemName);
            v_grpItem.Controls.Add(v_lUnitPrice);
            v_grpItem.Controls.Add(v_eUnitPrice);
            v_grpItem.Controls.Add(v_cbReturnableVat);
            v_grpItem.Location = new Point(6, 244);
            v_grpItem.Name = "v_grpItem";
            v_grpItem.Size = new Size(442, 108);
            v_grpItem.TabIndex = 10;
            v_grpItem.TabStop = false;
            v_grpItem.Text = "Položka";
            // 
            // v_chbReturnablePack
            // 
            v_chbReturnablePack.AutoSize = true;
            v_chbReturnablePack.Location = new Point(357, 83);
            v_chbReturnablePack.Name = "v_chbReturnablePack";
            v_chbReturnablePack.Size = new Size(79, 17);
            v_chbReturnablePack.TabIndex = 8;
            v_chbReturnablePack.Text = "Vratný obal";
            v_chbReturnablePack.UseVisualStyleBackColor = true;
            v_chbReturnablePack.CheckedChanged += new EventHandler(ItemParamChanged);
            // 
            // v_cbVatIndex
            // 
            v_cbVatIndex.DropDownStyle = ComboBoxStyle.DropDownList;
            v_cbVatIndex.FormattingEnabled = true;
            v_cbVatIndex.Location = new Point(167, 81);
            v_cbVatIndex.Name = "v_cbVatIndex";
            v_cbVatIndex.Size = new Size(184, 21);
            v_cbVatIndex.TabIndex = 7;
            v_cbVatIndex.SelectedIndexChanged += new EventHandler(ItemParamChanged);
            // 
            // v_lQuantity
            // 
            v_lQuantity.AutoSize = true;
            v_lQuantity.Location = new Point(105, 65);
            v_lQuantity.Name = "v_lQuantity";
            v_lQuantity.Size = new Size(56, 13);
            v_lQuantity.TabIndex = 4;
            v_lQuantity.Text = "Množstvo:";
            // 
            // v_lVatIndex
            // 
            v_lVatIndex.AutoSize = true;
            v_lVatIndex.Location = new Point(167, 65);
            v_lVatIndex.Name = "v_lVatIndex";
            v_lVatIndex.Size = new Size(30, 13);
            v_lVatIndex.TabIndex = 6;
            v_lVatIndex.Text = "Daň:";
            // 
            // v_eQuantity
            // 
            v_eQuantity.Location = new Point(105, 81);
            v_eQuantity.MaxLength = 15;
            v_eQuantity.Name = "v_eQuantity";
            v_eQuantity.Size = new Size(56, 20);
            v_eQuantity.TabIndex = 5;
            v_eQuantity.TextChanged += new EventHandler(ItemParamChanged);
            v_eQuantity.Leave += new EventHandler(Quantity_Leave);
            // 
            // v_cbReturnableVat
            // 
            v_cbReturnableVat.DropDownStyle = ComboBoxStyle.DropDownList;
            v_cbReturnableVat.FormattingEnabled = true;
            v_cbReturnableVat.Location = new Point(167, 81);
            v_cbReturnableVat.Name = "v_cbReturnableVat";
            v_cbReturnableVat.Size = new Size(184, 21);
            v_cbReturnableVat.TabIndex = 9;
            // 
            // v_chbEndReceiptOnSale
            // 
            v_chbEndReceiptOnSale.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            v_chbEndReceiptOnSale.AutoSize = true;
            v_chbEndReceiptOnSale.Location = new Point(173, 362);
            v_chbEndReceiptOnSale.Name = "v_chbEndReceiptOnSale";
            v_chbEndReceiptOnSale.Size = new Size(184, 17);
            v_chbEndReceiptOnSale.TabIndex = 13;
            v_chbEndReceiptOnSale.Text = "Ukončiť nákup pri predaji položky";
            v_chbEndReceiptOnSale.UseVisualStyleBackColor = true;
            v_chbEndReceiptOnSale.CheckedChanged += new EventHandler(EndReceiptOnSale_CheckedChanged);
            // 
            // v_btnClear
            // 
            v_btnClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            v_btnClear.Location = new Point(382, 358);
            v_btnClear.Name = "v_btnClear";
            v_btnClear.Size = new Size(66, 23);
            v_btnClear.TabIndex = 14;
            v_btnClear.Text = "Vymazať";
            v_btnClear.UseVisualStyleBackColor = true;
            v_btnClear.Click += new EventHandler(ClearData);
            // 
            // v_grpPayments
            // 
            v_grpPayments.Controls.Add(v_btnSendEmptyPayment);
            v_grpPayments.Controls.Add(v_btnSendPayment);
            v_grpPayments.Controls.Add(v_lPaymentValue);
            v_grpPayments.Controls.Add(v_cbPaymentType);
            v_grpPayments.Controls.Add(v_ePaymentValue);
            v_grpPayments.Location = new Point(12, 494);
            v_grpPayments.Name = "v_grpPayments";
            v_grpPayments.Size = new Size(224, 92);
            v_grpPayments.TabIndex = 2;
            v_grpPayments.TabStop = false;
            v_grpPayments.Text = "Platby";
            // 
            // v_btnSendEmptyPayment
            // 
            v_btnSendEmptyPayment.Location = new Point(78, 58);
            v_btnSendEmptyPayment.Name = "v_btnSendEmptyPayment";
            v_btnSendEmptyPayment.Size = new Size(66, 23);
            v_btnSendEmptyPayment.TabIndex = 4;
            v_btnSendEmptyPayment.Text = "Vyplatiť";
            v_btnSendEmptyPayment.UseVisualStyleBackColor = true;
            v_btnSendEmptyPayment.Click += new EventHandler(PayAll);
            // 
            // v_btnSendPayment
            // 
            v_btnSendPayment.Location = new Point(6, 58);
            v_btnSendPayment.Name = "v_btnSendPayment";
            v_btnSendPayment.Size = new Size(66, 23);
            v_btnSendPayment.TabIndex = 3;
            v_btnSendPayment.Text = "Zaplatiť";
            v_btnSendPayment.UseVisualStyleBackColor = true;
            v_btnSendPayment.Click += new EventHandler(PayGivenValue);
            // 
            // v_lPaymentValue
            // 
            v_lPaymentValue.AutoSize = true;
            v_lPaymentValue.Location = new Point(6, 16);
            v_lPaymentValue.Name = "v_lPaymentValue";
            v_lPaymentValue.Size = new Size(34, 13);
            v_lPaymentValue.TabIndex = 0;
            v_lPaymentValue.Text = "Suma";
            // 
            // v_ePaymentValue
            // 
            v_ePaymentValue.Location = new Point(6, 32);
            v_ePaymentValue.MaxLength = 9;
            v_ePaymentValue.Name = "v_ePaymentValue";
            v_ePaymentValue.Size = new Size(101, 20);
            v_ePaymentValue.TabIndex = 1;
            v_ePaymentValue.TextChanged += new EventHandler(PaymentValue_TextChanged);
            v_ePaymentValue.Leave += new EventHandler(PaymentValue_Leave);
            // 
            // v_grpOtherFunctions
            // 
            v_grpOtherFunctions.Controls.Add(v_btnReport);
            v_grpOtherFunctions.Controls.Add(v_btnReceiptVoid);
            v_grpOtherFunctions.Controls.Add(v_btnDuplicate);
            v_grpOtherFunctions.Location = new Point(242, 538);
            v_grpOtherFunctions.Name = "v_grpOtherFunctions";
            v_grpOtherFunctions.Size = new Size(224, 48);
            v_grpOtherFunctions.TabIndex = 3;
            v_grpOtherFunctions.TabStop = false;
            v_grpOtherFunctions.Text = "Iné funkcie";
            // 
            // v_btnReport
            // 
            v_btnReport.Location = new Point(150, 19);
            v_btnReport.Name = "v_btnReport";
            v_btnReport.Size = new Size(66, 23);
            v_btnReport.TabIndex = 2;
            v_btnReport.Text = "Uzávierka";
            v_btnReport.UseVisualStyleBackColor = true;
            v_btnReport.Click += new EventHandler(MakeReport);
            // 
            // v_btnReceiptVoid
            // 
            v_btnReceiptVoid.Location = new Point(78, 19);
            v_btnReceiptVoid.Name = "v_btnReceiptVoid";
            v_btnReceiptVoid.Size = new Size(66, 23);
            v_btnReceiptVoid.TabIndex = 1;
            v_btnReceiptVoid.Text = "Anulácia";
            v_btnReceiptVoid.UseVisualStyleBackColor = true;
            v_btnReceiptVoid.Click += new EventHandler(ReceiptVoid);
            // 
            // v_btnDuplicate
            // 
            v_btnDuplicate.Location = new Point(6, 19);
            v_btnDuplicate.Name = "v_btnDuplicate";
            v_btnDuplicate.Size = new Size(66, 23);
            v_btnDuplicate.TabIndex = 0;
            v_btnDuplicate.Text = "Duplikát";
            v_btnDuplicate.UseVisualStyleBackColor = true;
            v_btnDuplicate.Click += new EventHandler(PrintDuplicate);
            // 
            // saleGroupBox
            // 
            saleGroupBox.Controls.Add(repurchaseContainerButton);
            saleGroupBox.Controls.Add(originalReferenceNumberTextBox);
            saleGroupBox.Controls.Add(originalReferenceNumberLabel);
            saleGroupBox.Controls.Add(v_chbEndReceiptOnSale);
            saleGroupBox.Controls.Add(v_grpItem);
            saleGroupBox.Controls.Add(trainingModeCheckBox);
            saleGroupBox.Controls.Add(documentTypeComboBox);
            saleGroupBox.Controls.Add(documentTypeLabel);
            saleGroupBox.Controls.Add(v_btnClear);
            saleGroupBox.Controls.Add(paragonCheckBox);
            saleGroupBox.Controls.Add(customerCheckBox);
            saleGroupBox.Controls.Add(getCashRegisterStateButton);
            saleGroupBox.Controls.Add(customerGroupBox);
            saleGroupBox.Controls.Add(paragonGroupBox);
            saleGroupBox.Controls.Add(sellItemButton);
            saleGroupBox.Location = new Point(12, 101);
            saleGroupBox.Name = "saleGroupBox";
            saleGroupBox.Size = new Size(454, 387);
            saleGroupBox.TabIndex = 1;
            saleGroupBox.TabStop = false;
            saleGroupBox.Text = "Predaj";
            // 
            // repurchaseContainerButton
            // 
            repurchaseContainerButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            repurchaseContainerButton.Location = new Point(78, 358);
            repurchaseContainerButton.Name = "repurchaseContainerButton";
            repurchaseContainerButton.Size = new Size(78, 23);
            repurchaseContainerButton.TabIndex = 12;
            repurchaseContainerButton.Text = "Vykúpiť obal";
            repurchaseContainerButton.UseVisualStyleBackColor = true;
            repurchaseContainerButton.Click += new EventHandler(SellItem);
            // 
            // originalReferenceNumberTextBox
            // 
            originalReferenceNumberTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            originalReferenceNumberTextBox.Location = new Point(6, 68);
            originalReferenceNumberTextBox.MaxLength = 50;
            originalReferenceNumberTextBox.Name = "originalReferenceNumberTextBox";
            originalReferenceNumberTextBox.Size = new Size(442, 20);
            originalReferenceNumberTextBox.TabIndex = 5;
            originalReferenceNumberTextBox.TextChanged += new EventHandler(ItemParamChanged);
            // 
            // originalReferenceNumberLabel
            // 
            originalReferenceNumberLabel.AutoSize = true;
            originalReferenceNumberLabel.Location = new Point(6, 52);
            originalReferenceNumberLabel.Name = "originalReferenceNumberLabel";
            originalReferenceNumberLabel.Size = new Size(190, 13);
            originalReferenceNumberLabel.TabIndex = 4;
            originalReferenceNumberLabel.Text = "Referenčné číslo pôvodného dokladu:";
            // 
            // trainingModeCheckBox
            // 
            trainingModeCheckBox.AutoSize = true;
            trainingModeCheckBox.Location = new Point(221, 23);
            trainingModeCheckBox.Name = "trainingModeCheckBox";
            trainingModeCheckBox.Size = new Size(106, 17);
            trainingModeCheckBox.TabIndex = 2;
            trainingModeCheckBox.Text = "Tréningový režim";
            trainingModeCheckBox.UseVisualStyleBackColor = true;
            trainingModeCheckBox.CheckedChanged += new EventHandler(TrainingModeCheckBox_CheckedChanged);
            // 
            // documentTypeComboBox
            // 
            documentTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            documentTypeComboBox.FormattingEnabled = true;
            documentTypeComboBox.Items.AddRange(new object[] { "Predaj", "Vrátenie", "Oprava" });
            documentTypeComboBox.Location = new Point(81, 21);
            documentTypeComboBox.Name = "documentTypeComboBox";
            documentTypeComboBox.Size = new Size(134, 21);
            documentTypeComboBox.TabIndex = 1;
            documentTypeComboBox.SelectedIndexChanged += new EventHandler(DocumentTypeComboBox_SelectedIndexChanged);
            documentTypeComboBox.EnabledChanged += new EventHandler(DocumentTypeComboBox_SelectedIndexChanged);
            // 
            // documentTypeLabel
            // 
            documentTypeLabel.AutoSize = true;
            documentTypeLabel.Location = new Point(6, 24);
            documentTypeLabel.Name = "documentTypeLabel";
            documentTypeLabel.Size = new Size(69, 13);
            documentTypeLabel.TabIndex = 0;
            documentTypeLabel.Text = "Typ dokladu:";
            // 
            // paragonCheckBox
            // 
            paragonCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            paragonCheckBox.AutoSize = true;
            paragonCheckBox.Location = new Point(18, 95);
            paragonCheckBox.Name = "paragonCheckBox";
            paragonCheckBox.Size = new Size(66, 17);
            paragonCheckBox.TabIndex = 6;
            paragonCheckBox.Text = "Paragon";
            paragonCheckBox.UseVisualStyleBackColor = true;
            paragonCheckBox.CheckedChanged += new EventHandler(ParagonCheckBox_CheckedChanged);
            paragonCheckBox.EnabledChanged += new EventHandler(ParagonCheckBox_CheckedChanged);
            // 
            // customerCheckBox
            // 
            customerCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            customerCheckBox.AutoSize = true;
            customerCheckBox.Location = new Point(18, 177);
            customerCheckBox.Name = "customerCheckBox";
            customerCheckBox.Size = new Size(72, 17);
            customerCheckBox.TabIndex = 8;
            customerCheckBox.Text = "Zákazník";
            customerCheckBox.UseVisualStyleBackColor = true;
            customerCheckBox.CheckedChanged += new EventHandler(CustomerCheckBox_CheckedChanged);
            customerCheckBox.EnabledChanged += new EventHandler(CustomerCheckBox_CheckedChanged);
            // 
            // getCashRegisterStateButton
            // 
            getCashRegisterStateButton.Location = new Point(352, 19);
            getCashRegisterStateButton.Name = "getCashRegisterStateButton";
            getCashRegisterStateButton.Size = new Size(96, 23);
            getCashRegisterStateButton.TabIndex = 3;
            getCashRegisterStateButton.Text = "Obnoviť stav";
            getCashRegisterStateButton.UseVisualStyleBackColor = true;
            getCashRegisterStateButton.Click += new EventHandler(GetCashRegisterStateButton_Click);
            // 
            // customerGroupBox
            // 
            customerGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            customerGroupBox.Controls.Add(customerIdentTextBox);
            customerGroupBox.Controls.Add(customerTypeComboBox);
            customerGroupBox.Enabled = false;
            customerGroupBox.Location = new Point(6, 179);
            customerGroupBox.Name = "customerGroupBox";
            customerGroupBox.Size = new Size(442, 59);
            customerGroupBox.TabIndex = 9;
            customerGroupBox.TabStop = false;
            // 
            // customerIdentTextBox
            // 
            customerIdentTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            customerIdentTextBox.Location = new Point(82, 24);
            customerIdentTextBox.MaxLength = 50;
            customerIdentTextBox.Name = "customerIdentTextBox";
            customerIdentTextBox.Size = new Size(354, 20);
            customerIdentTextBox.TabIndex = 1;
            customerIdentTextBox.TextChanged += new EventHandler(ItemParamChanged);
            // 
            // customerTypeComboBox
            // 
            customerTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            customerTypeComboBox.FormattingEnabled = true;
            customerTypeComboBox.Items.AddRange(new object[] { "IČO", "IČ DPH", "DIČ", "iné" });
            customerTypeComboBox.Location = new Point(6, 23);
            customerTypeComboBox.Name = "customerTypeComboBox";
            customerTypeComboBox.Size = new Size(70, 21);
            customerTypeComboBox.TabIndex = 0;
            customerTypeComboBox.SelectedIndexChanged += new EventHandler(ItemParamChanged);
            // 
            // paragonGroupBox
            // 
            paragonGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            paragonGroupBox.Controls.Add(paragonTimeLabel);
            paragonGroupBox.Controls.Add(paragonTimePicker);
            paragonGroupBox.Controls.Add(paragonDateLabel);
            paragonGroupBox.Controls.Add(paragonNumberLabel);
            paragonGroupBox.Controls.Add(paragonNumberTextBox);
            paragonGroupBox.Controls.Add(paragonDatePicker);
            paragonGroupBox.Enabled = false;
            paragonGroupBox.Location = new Point(6, 98);
            paragonGroupBox.Name = "paragonGroupBox";
            paragonGroupBox.Size = new Size(442, 73);
            paragonGroupBox.TabIndex = 7;
            paragonGroupBox.TabStop = false;
            // 
            // paragonTimeLabel
            // 
            paragonTimeLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            paragonTimeLabel.AutoSize = true;
            paragonTimeLabel.Location = new Point(343, 31);
            paragonTimeLabel.Name = "paragonTimeLabel";
            paragonTimeLabel.Size = new Size(79, 13);
            paragonTimeLabel.TabIndex = 5;
            paragonTimeLabel.Text = "Čas vystavenia";
            // 
            // paragonTimePicker
            // 
            paragonTimePicker.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            paragonTimePicker.Format = DateTimePickerFormat.Time;
            paragonTimePicker.Location = new Point(346, 47);
            paragonTimePicker.Name = "paragonTimePicker";
            paragonTimePicker.ShowUpDown = true;
            paragonTimePicker.Size = new Size(88, 20);
            paragonTimePicker.TabIndex = 0;
            paragonTimePicker.ValueChanged += new EventHandler(ItemParamChanged);
            // 
            // paragonDateLabel
            // 
            paragonDateLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            paragonDateLabel.AutoSize = true;
            paragonDateLabel.Location = new Point(125, 31);
            paragonDateLabel.Name = "paragonDateLabel";
            paragonDateLabel.Size = new Size(92, 13);
            paragonDateLabel.TabIndex = 3;
            paragonDateLabel.Text = "Dátum vystavenia";
            // 
            // paragonNumberLabel
            // 
            paragonNumberLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            paragonNumberLabel.AutoSize = true;
            paragonNumberLabel.Location = new Point(6, 31);
            paragonNumberLabel.Name = "paragonNumberLabel";
            paragonNumberLabel.Size = new Size(79, 13);
            paragonNumberLabel.TabIndex = 0;
            paragonNumberLabel.Text = "Číslo paragonu";
            // 
            // paragonNumberTextBox
            // 
            paragonNumberTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            paragonNumberTextBox.Location = new Point(6, 47);
            paragonNumberTextBox.MaxLength = 10;
            paragonNumberTextBox.Name = "paragonNumberTextBox";
            paragonNumberTextBox.Size = new Size(100, 20);
            paragonNumberTextBox.TabIndex = 1;
            paragonNumberTextBox.TextChanged += new EventHandler(ItemParamChanged);
            // 
            // paragonDatePicker
            // 
            paragonDatePicker.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            paragonDatePicker.Location = new Point(130, 47);
            paragonDatePicker.MaxDate = new DateTime(2040, 12, 31, 0, 0, 0, 0);
            paragonDatePicker.MinDate = new DateTime(2019, 4, 1, 0, 0, 0, 0);
            paragonDatePicker.Name = "paragonDatePicker";
            paragonDatePicker.Size = new Size(192, 20);
            paragonDatePicker.TabIndex = 4;
            paragonDatePicker.ValueChanged += new EventHandler(ItemParamChanged);
            // 
            // receiptIdentifierLabel
            // 
            receiptIdentifierLabel.AutoSize = true;
            receiptIdentifierLabel.Location = new Point(242, 496);
            receiptIdentifierLabel.Name = "receiptIdentifierLabel";
            receiptIdentifierLabel.Size = new Size(103, 13);
            receiptIdentifierLabel.TabIndex = 7;
            receiptIdentifierLabel.Text = "Identifikátor účtenky";
            // 
            // receiptIdentifierTextBox
            // 
            receiptIdentifierTextBox.Location = new Point(242, 512);
            receiptIdentifierTextBox.Name = "receiptIdentifierTextBox";
            receiptIdentifierTextBox.ReadOnly = true;
            receiptIdentifierTextBox.Size = new Size(224, 20);
            receiptIdentifierTextBox.TabIndex = 6;
            receiptIdentifierTextBox.TabStop = false;
            // 
            // FlexyMiniRegisterDlg
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(478, 598);
            Controls.Add(receiptIdentifierLabel);
            Controls.Add(receiptIdentifierTextBox);
            Controls.Add(saleGroupBox);
            Controls.Add(v_grpOtherFunctions);
            Controls.Add(v_grpPayments);
            Controls.Add(v_grpConfig);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "FlexyMiniRegisterDlg";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Predaj Euro-50, Euro-150, Euro-80";
            FormClosing += new FormClosingEventHandler(FlexyMiniRegister_FormClosing);
            Load += new EventHandler(FlexyMiniRegister_Load);
            v_grpConfig.ResumeLayout(false);
            v_grpConfig.PerformLayout();
            v_grpItem.ResumeLayout(false);
            v_grpItem.PerformLayout();
            v_grpPayments.ResumeLayout(false);
            v_grpPayments.PerformLayout();
            v_grpOtherFunctions.ResumeLayout(false);
            saleGroupBox.ResumeLayout(false);
            saleGroupBox.PerformLayout();
            customerGroupBox.ResumeLayout(false);
            customerGroupBox.PerformLayout();
            paragonGroupBox.ResumeLayout(false);
            paragonGroupBox.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Carries the library error code so callers can react to specific failures, as SellItem
        /// does. The message is the library's error text, except that a PV command rejected for too
        /// much data gets a fixed message about the payment type.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "No reason to do so")]
        [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic", Justification = "No reason to do so")]
        [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "Not used code should not be implemented")]
        private sealed class CommException : Exception
        {
            public eGRetVal ErrorCode { get; }

            private static string GetMessage(eGRetVal errorCode, string commandName, ICommLib ecr)
            {
                if (commandName == "PV" && errorCode == eGRetVal.InvalidInputTooMuchData)
                {
                    return "Zvolený typ platby nie je podporovaný pripojenou verziou pokladnice.";
                }
                else
                {
                    string values;
                    ecr.GetErrorText(errorCode, out values);
                    return values;
                }
            }

            internal CommException(eGRetVal errorCode, string commandName, ICommLib ecr) : base(GetMessage(errorCode, commandName, ecr))
            {
                ErrorCode = errorCode;
            }
        }

        /// <summary>
        /// NoSale means no receipt is in progress, Items means items are being added, and Payment
        /// means a payment has been sent and item entry is locked.
        /// </summary>
        private enum SaleState
        {
            NoSale,
            Items,
            Payment
        }
    }
}
