/*
 * Stand-in for the register maker's Telbetec.ElcommLib library and for the cash register itself.
 * It does no serial or network I/O: the register is kept in memory in this object, computes the
 * receipts, the payments and the day's totals from what it is sent, and writes what the real
 * register would print to standard output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Telbetec.ElcommLib
{
    public sealed class CCommLib : ICommLib, IDisposable
    {
        private static readonly string[] registerNames = { "Euro-50", "Euro-150", "Euro-80", "Euro-155TE", "Euro-2100i" };

        /// <summary>
        /// VAT rates in percent by the level number sent with an item; level 5 is the returnable
        /// container.
        /// </summary>
        private static readonly Dictionary<int, decimal> vatRates = new Dictionary<int, decimal>
        {
            { 1, 23m }, { 2, 5m }, { 3, 0m }, { 5, 0m }, { 6, 19m }, { 7, 20m }, { 8, 10m }
        };
        private const int containerVatLevel = 5;

        private bool initialized;
        private eCashRegisterUID activeRegister;
        private string port;
        private bool connected;

        // The command context opened by OpenReceipt.
        private bool receiptOpened;
        private bool training;
        private string documentType;

        // The receipt begun by BR, kept across connections until it is paid or voided.
        private bool inReceipt;
        private bool receiptTraining;
        private bool receiptNegative;
        private bool anyItem;
        private decimal total;
        private decimal paid;
        private readonly Dictionary<int, decimal> receiptVat = new Dictionary<int, decimal>();
        private readonly Dictionary<string, decimal> receiptPayments = new Dictionary<string, decimal>();
        private List<string> receiptLines = new List<string>();
        private List<string> lastReceiptLines;

        private string status = "";
        private int referenceCounter;
        private string referenceId = "";

        // The day's totals since the last Z report.
        private readonly Dictionary<int, decimal> dayVat = new Dictionary<int, decimal>();
        private readonly Dictionary<string, decimal> dayPayments = new Dictionary<string, decimal>();
        private int dayReceipts;
        private int zReportNumber;

        public eGRetVal Initialize(string country)
        {
            if (country != "SK")
            {
                return eGRetVal.InvalidInputData;
            }
            initialized = true;
            return eGRetVal.NoError;
        }

        /// <summary>
        /// The stand-in has no warnings, so every code other than NoError is an error.
        /// </summary>
        public eGRetVal GetErrorLevel(eGRetVal retVal)
        {
            return retVal;
        }

        public eGRetVal GetErrorText(eGRetVal errorCode, out string text)
        {
            switch (errorCode)
            {
            case eGRetVal.NoError:
                text = "Bez chyby.";
                break;
            case eGRetVal.InvalidInputData:
                text = "Neplatné vstupné údaje.";
                break;
            case eGRetVal.InvalidInputTooMuchData:
                text = "Príliš veľa vstupných údajov.";
                break;
            case eGRetVal.InvalidIndex:
                text = "Neplatný index.";
                break;
            case eGRetVal.NotInitialized:
                text = "Knižnica nie je inicializovaná.";
                break;
            case eGRetVal.NotConnected:
                text = "Pokladnica nie je pripojená.";
                break;
            case eGRetVal.PortNotSet:
                text = "Nie je nastavený port pokladnice.";
                break;
            case eGRetVal.UnknownCommand:
                text = "Neznámy príkaz.";
                break;
            case eGRetVal.ReceiptError_NotOpened:
                text = "Doklad nie je otvorený.";
                break;
            case eGRetVal.ReceiptError_WrongOrder:
                text = "Nesprávne poradie príkazov dokladu.";
                break;
            case eGRetVal.ReceiptError_OperationNotPossible:
                text = "Operáciu nie je možné v tomto stave pokladnice vykonať.";
                break;
            default:
                text = "Neznáma chyba.";
                return eGRetVal.InvalidIndex;
            }
            return eGRetVal.NoError;
        }

        public eGRetVal GetCashRegisterName(int index, out eCashRegisterUID uid, out string name)
        {
            if (!initialized || index < 1 || index > registerNames.Length)
            {
                uid = eCashRegisterUID.None;
                name = null;
                return initialized ? eGRetVal.InvalidIndex : eGRetVal.NotInitialized;
            }
            uid = (eCashRegisterUID)index;
            name = registerNames[index - 1];
            return eGRetVal.NoError;
        }

        public eGRetVal SetActiveCashRegister(eCashRegisterUID uid)
        {
            if (!initialized)
            {
                return eGRetVal.NotInitialized;
            }
            if (uid == eCashRegisterUID.None || !Enum.IsDefined(typeof(eCashRegisterUID), uid))
            {
                return eGRetVal.InvalidInputData;
            }
            activeRegister = uid;
            return eGRetVal.NoError;
        }

        /// <summary>
        /// Takes "port" as "TCP://host" for the Ethernet types, or "name:baud,parity,data,stop".
        /// </summary>
        public eGRetVal SetConfigValue(string name, string value)
        {
            if (name != "port" || string.IsNullOrEmpty(value))
            {
                return eGRetVal.InvalidInputData;
            }
            if (value.StartsWith("TCP://", StringComparison.OrdinalIgnoreCase))
            {
                if (value.Length == 6 || (activeRegister != eCashRegisterUID.Euro155TE && activeRegister != eCashRegisterUID.Euro2100i))
                {
                    return eGRetVal.InvalidInputData;
                }
            }
            else
            {
                int colon = value.LastIndexOf(':');
                int baud;
                string[] settings = value.Substring(colon + 1).Split(',');
                if (colon <= 0 || settings.Length != 4 || !int.TryParse(settings[0], out baud))
                {
                    return eGRetVal.InvalidInputData;
                }
            }
            port = value;
            return eGRetVal.NoError;
        }

        public eGRetVal Connect(string user, string password)
        {
            if (!initialized || activeRegister == eCashRegisterUID.None)
            {
                return eGRetVal.NotInitialized;
            }
            if (port == null)
            {
                return eGRetVal.PortNotSet;
            }
            connected = true;
            return eGRetVal.NoError;
        }

        public int Disconnect()
        {
            connected = false;
            receiptOpened = false;
            return 0;
        }

        /// <summary>
        /// Opens the command context: mode "registration" or "training", type "sale", "refund" or
        /// "correction". BR uses them to begin a receipt.
        /// </summary>
        public eGRetVal OpenReceipt(string mode, string type)
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if ((mode != "registration" && mode != "training") || (type != "sale" && type != "refund" && type != "correction"))
            {
                return eGRetVal.InvalidInputData;
            }
            training = mode == "training";
            documentType = type;
            receiptOpened = true;
            return eGRetVal.NoError;
        }

        public eGRetVal CloseReceipt()
        {
            if (!receiptOpened)
            {
                return eGRetVal.ReceiptError_NotOpened;
            }
            receiptOpened = false;
            return eGRetVal.NoError;
        }

        public eGRetVal ReceiptCommand(string command, string data)
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (!receiptOpened)
            {
                return eGRetVal.ReceiptError_NotOpened;
            }
            string[] fields = string.IsNullOrEmpty(data) ? new string[0] : data.Split('\t');
            switch (command)
            {
            case "BR":
                return BeginReceipt(data);
            case "PAR":
                return AddHeader(fields.Length == 3 && IsDigits(fields[0], 1, 10) && IsDate(fields[1] + fields[2], "ddMMyyyyHHmm"), "Paragon č. " + data.Replace('\t', ' '));
            case "CUST":
                return AddHeader(fields.Length == 2 && Array.IndexOf(new[] { "ICO", "ICDPH", "DIC", "INE" }, fields[0]) >= 0 && fields[1].Length > 0, "Zákazník " + data.Replace('\t', ' '));
            case "SI":
            case "SC":
            case "RC":
                return AddItem(command, fields);
            case "PV":
                return Pay(fields);
            case "PD":
                return PrintDuplicate();
            case "VR":
                return VoidReceipt();
            default:
                return eGRetVal.UnknownCommand;
            }
        }

        /// <summary>
        /// Answers "FiscalInfo\status" ("" before the first receipt, then Opened, Registered or
        /// Voided) and "FiscalInfo\Reference_ID" (the last receipt's reference).
        /// </summary>
        public eGRetVal GetDeviceInfo(string name, out string data)
        {
            data = null;
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            switch (name)
            {
            case @"FiscalInfo\status":
                data = status;
                return eGRetVal.NoError;
            case @"FiscalInfo\Reference_ID":
                data = referenceId;
                return eGRetVal.NoError;
            default:
                return eGRetVal.InvalidInputData;
            }
        }

        /// <summary>
        /// FINREPORT prints the day's totals; with Z_Report among the options it also resets them.
        /// </summary>
        public eGRetVal MakeReport(string report, string options, string from, string to)
        {
            if (!connected)
            {
                return eGRetVal.NotConnected;
            }
            if (report != "FINREPORT" || options == null)
            {
                return eGRetVal.InvalidInputData;
            }
            if (inReceipt)
            {
                return eGRetVal.ReceiptError_OperationNotPossible;
            }
            bool zReport = Array.IndexOf(options.Split('\t'), "Z_Report") >= 0;
            List<string> lines = new List<string>();
            lines.Add(zReport ? "UZÁVIERKA Z č. " + (zReportNumber + 1) : "PREHĽAD X");
            lines.Add("Počet dokladov: " + dayReceipts);
            AppendTotals(lines, dayVat, dayPayments);
            Print(lines);
            if (zReport)
            {
                zReportNumber++;
                dayVat.Clear();
                dayPayments.Clear();
                dayReceipts = 0;
            }
            return eGRetVal.NoError;
        }

        public void Dispose()
        {
            Disconnect();
        }

        private eGRetVal BeginReceipt(string reference)
        {
            if (inReceipt)
            {
                return eGRetVal.ReceiptError_OperationNotPossible;
            }
            if (documentType != "sale" && string.IsNullOrWhiteSpace(reference))
            {
                return eGRetVal.InvalidInputData;
            }
            inReceipt = true;
            receiptTraining = training;
            receiptNegative = documentType != "sale";
            anyItem = false;
            total = 0;
            paid = 0;
            receiptVat.Clear();
            receiptPayments.Clear();
            receiptLines = new List<string>();
            status = "Opened";
            AddLine(training ? "*** TRÉNINGOVÝ DOKLAD ***" : documentType == "sale" ? "POKLADNIČNÝ DOKLAD" : documentType == "refund" ? "VRÁTENIE" : "OPRAVA");
            if (receiptNegative)
            {
                AddLine("Pôvodný doklad: " + reference);
            }
            return eGRetVal.NoError;
        }

        /// <summary>
        /// Paragon and customer data go only right after BR, before any item.
        /// </summary>
        private eGRetVal AddHeader(bool valid, string line)
        {
            if (!inReceipt || anyItem)
            {
                return eGRetVal.ReceiptError_WrongOrder;
            }
            if (!valid)
            {
                return eGRetVal.InvalidInputData;
            }
            AddLine(line);
            return eGRetVal.NoError;
        }

        /// <summary>
        /// Fields: name, price, VAT level, reason, then optionally a quantity, '*' or '/' and a
        /// second quantity. Refund and correction documents and bought back containers count
        /// negative.
        /// </summary>
        private eGRetVal AddItem(string command, string[] fields)
        {
            if (!inReceipt)
            {
                return eGRetVal.ReceiptError_WrongOrder;
            }
            if (paid != 0)
            {
                return eGRetVal.ReceiptError_OperationNotPossible;
            }
            decimal price;
            decimal quantity = 1;
            decimal quantity2;
            int level;
            int reason;
            if ((fields.Length != 4 && fields.Length != 5 && fields.Length != 7) || fields[0].Trim().Length == 0
                || !TryParse(fields[1], out price) || !int.TryParse(fields[2], out level) || !int.TryParse(fields[3], out reason)
                || !vatRates.ContainsKey(level) || (level == containerVatLevel) != (command != "SI") || reason < 0 || reason > (level == 3 ? 6 : 0)
                || (fields.Length > 4 && (!TryParse(fields[4], out quantity) || quantity <= 0)))
            {
                return eGRetVal.InvalidInputData;
            }
            if (fields.Length == 7)
            {
                if (!TryParse(fields[6], out quantity2) || quantity2 <= 0 || (fields[5] != "*" && fields[5] != "/"))
                {
                    return eGRetVal.InvalidInputData;
                }
                quantity = fields[5] == "*" ? quantity * quantity2 : quantity / quantity2;
            }
            decimal amount = Math.Round(price * quantity, 2, MidpointRounding.AwayFromZero);
            if (receiptNegative || command == "RC")
            {
                amount = -amount;
            }
            anyItem = true;
            total += amount;
            Add(receiptVat, level, amount);
            AddLine(string.Format(CultureInfo.InvariantCulture, "{0,-24}{1,8:0.###} x {2,9:0.00}{3,10:0.00} {4}", fields[0].Trim(), quantity, price, amount, (char)('A' + level - 1)));
            return eGRetVal.NoError;
        }

        /// <summary>
        /// Fields: an amount (empty for the rest), cash, cheque or card, and "foreign" for cash in
        /// another currency; no fields pay the rest in cash. Only cash gives change. A receipt whose
        /// total is not positive is paid out whole. Once the total is covered, the receipt is
        /// registered and gets the next reference.
        /// </summary>
        private eGRetVal Pay(string[] fields)
        {
            if (!inReceipt || !anyItem)
            {
                return eGRetVal.ReceiptError_WrongOrder;
            }
            if (fields.Length > 3 || (fields.Length == 3 && fields[2] != "foreign"))
            {
                return eGRetVal.InvalidInputData;
            }
            if (fields.Length == 3 && activeRegister == eCashRegisterUID.Euro80)
            {
                return eGRetVal.InvalidInputTooMuchData;
            }
            string type = fields.Length >= 2 ? fields[1] : "cash";
            if (type != "cash" && type != "cheque" && type != "card" || (fields.Length == 3 && type != "cash"))
            {
                return eGRetVal.InvalidInputData;
            }
            string name = fields.Length == 3 ? "Druhá mena" : type == "cash" ? "Hotovosť" : type == "cheque" ? "Šek" : "Karta";
            decimal rest = total - paid;
            decimal amount = rest;
            if (fields.Length > 0 && fields[0].Length > 0)
            {
                if (!TryParse(fields[0], out amount) || amount <= 0)
                {
                    return eGRetVal.InvalidInputData;
                }
                if (rest <= 0 || (amount > rest && type != "cash"))
                {
                    return eGRetVal.ReceiptError_OperationNotPossible;
                }
            }
            paid += amount;
            Add(receiptPayments, name, Math.Min(amount, rest));
            AddLine(string.Format(CultureInfo.InvariantCulture, "{0,-42}{1,10:0.00}", name, amount));
            if (total > 0 && paid < total)
            {
                return eGRetVal.NoError;
            }
            AddLine(string.Format(CultureInfo.InvariantCulture, "{0,-42}{1,10:0.00}", "SPOLU", total));
            List<string> totals = new List<string>();
            AppendTotals(totals, receiptVat, new Dictionary<string, decimal>());
            receiptLines.AddRange(totals);
            Print(totals);
            if (paid > total && total > 0)
            {
                AddLine(string.Format(CultureInfo.InvariantCulture, "{0,-42}{1,10:0.00}", "Vydané", paid - total));
            }
            referenceId = (++referenceCounter).ToString("D6", CultureInfo.InvariantCulture);
            AddLine("Referenčné číslo: " + referenceId);
            if (!receiptTraining)
            {
                dayReceipts++;
                foreach (KeyValuePair<int, decimal> vat in receiptVat)
                {
                    Add(dayVat, vat.Key, vat.Value);
                }
                foreach (KeyValuePair<string, decimal> payment in receiptPayments)
                {
                    Add(dayPayments, payment.Key, payment.Value);
                }
            }
            lastReceiptLines = receiptLines;
            inReceipt = false;
            status = "Registered";
            return eGRetVal.NoError;
        }

        private eGRetVal PrintDuplicate()
        {
            if (inReceipt || lastReceiptLines == null)
            {
                return eGRetVal.ReceiptError_OperationNotPossible;
            }
            List<string> lines = new List<string>();
            lines.Add("*** DUPLIKÁT ***");
            lines.AddRange(lastReceiptLines);
            Print(lines);
            return eGRetVal.NoError;
        }

        private eGRetVal VoidReceipt()
        {
            if (!inReceipt || paid != 0)
            {
                return eGRetVal.ReceiptError_OperationNotPossible;
            }
            AddLine("*** DOKLAD ANULOVANÝ ***");
            inReceipt = false;
            status = "Voided";
            return eGRetVal.NoError;
        }

        private void AddLine(string line)
        {
            receiptLines.Add(line);
            Console.WriteLine(line);
        }

        private static void Print(List<string> lines)
        {
            StringBuilder text = new StringBuilder();
            foreach (string line in lines)
            {
                text.AppendLine(line);
            }
            Console.Write(text.ToString());
        }

        private static void AppendTotals(List<string> lines, Dictionary<int, decimal> vat, Dictionary<string, decimal> payments)
        {
            foreach (KeyValuePair<int, decimal> level in vat)
            {
                decimal tax = Math.Round(level.Value * vatRates[level.Key] / (100 + vatRates[level.Key]), 2, MidpointRounding.AwayFromZero);
                lines.Add(string.Format(CultureInfo.InvariantCulture, "DPH {0} {1,5:0.##} %  základ {2,10:0.00}  daň {3,8:0.00}", (char)('A' + level.Key - 1), vatRates[level.Key], level.Value - tax, tax));
            }
            foreach (KeyValuePair<string, decimal> payment in payments)
            {
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0,-42}{1,10:0.00}", payment.Key, payment.Value));
            }
        }

        private static void Add<TKey>(Dictionary<TKey, decimal> sums, TKey key, decimal value)
        {
            decimal sum;
            sums.TryGetValue(key, out sum);
            sums[key] = sum + value;
        }

        private static bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

        private static bool IsDigits(string text, int minimum, int maximum)
        {
            long number;
            return text.Length >= minimum && text.Length <= maximum && long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number > 0;
        }

        private static bool IsDate(string text, string format)
        {
            DateTime date;
            return DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }
    }
}
