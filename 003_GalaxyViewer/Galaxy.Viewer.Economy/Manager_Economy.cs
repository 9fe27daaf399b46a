/*
 * Tracks the user's bank balance locally and handles the economy packets from the universe server.
 * Balance packets replace the stored value, while payment receipts are first matched to the local
 * user as sender or recipient. The receipt then travels with a user-info lookup so that the other
 * party's name can be shown. Every change to the balance goes through `UpdateBalance` or
 * `SetInitialBalance`, which raise `Event_BankBalanceChanged` with the old value, the new value
 * and a formatted display string.
 */
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Network;
using System;

namespace Galaxy.Viewer.Economy
{
    class Manager_Economy : ManagerBase
    {
        readonly PEncoder_Economy PacketEncoder;
        /// <summary>
        /// The suffix is appended after the number, so it starts with a space.
        /// </summary>
        const string CurrencyPostFix = " G$";

        /// <summary>
        /// OldBalance, NewBalance, DisplayString
        /// </summary>
        internal Delegate_BankBalanceChanged Event_BankBalanceChanged;
        /// <summary>
        /// Users Bank Account Balance
        /// </summary>
        internal uint BankBalance { get; private set; }

        internal Manager_Economy()
        {
            //packet encoder
            PacketEncoder = new PEncoder_Economy();
        }
        internal override void Initialize()
        {
            // Routes every Economy-service universe packet to `Handle_UniversePacket`; no packet
            // is handled before this runs.
            Manager.Network.Subscribe_UniversePackets(Enum_Service.Economy, Handle_UniversePacket);
        }

        //Receive Network Packet
        private void Handle_UniversePacket(NetworkPacket packet)
        {
            // Any packet type other than a balance update or a payment receipt throws.
            switch ((Enum_PackEconomy)packet.PacketType)
            {
                case Enum_PackEconomy.BankBalance:
                    Response_BalanceUpdated(packet);
                    break;
                case Enum_PackEconomy.ResponseReceipt:
                    Response_PaymentReceipt(packet);
                    break;
                default:
                    throw new Exception("Economy Manager received unidentified message type: " + packet.PacketType);
            }
        }

        //Balance Updated
        private void Response_BalanceUpdated(NetworkPacket packet)
        {
            Net_EconomyBalance sourcedata = PacketEncoder.Read_BankBalance(packet);
            // A balance equal to the current one produces no event and no popup.
            if(BankBalance != sourcedata.BankBalance)
            {
                UpdateBalance(sourcedata.BankBalance, true);
                Manager.GUI.PopNotes.Create("Bank Balance Now " + BankBalance + " credits", GUI.UIGlobals.UITheme.ClipManager.ico_lrg_economy);
            }
        }

        //Transactions
        private void Response_PaymentReceipt(NetworkPacket packet)
        {
            NetResponse_PaymentReceipt receipt = PacketEncoder.ReadResponse_PaymentReceipt(packet);
            // The receipt is passed along as the pass object and comes back in the callback
            // together with the other party's user data.
            if(receipt.SenderID == Manager.Users.GetUserAccount.UserID)
            {
                //this user is sender
                Manager.Users.RequestUserInfo(receipt.RecipientID, UserInfoPaymentReceipt_AsSender, receipt);
            }
            else
            {
                //this user is recipeint
                Manager.Users.RequestUserInfo(receipt.SenderID, UserInfoPaymentReceipt_AsRecipient, receipt);
            }
        }
        private void UserInfoPaymentReceipt_AsSender(BaseTaskEventArgs e)
        {
            Net_UserData userinfo = e.RequestObject as Net_UserData;
            NetResponse_PaymentReceipt receipt = e.PassObject as NetResponse_PaymentReceipt;
            // The sender's balance is lowered only here, on a successful receipt; a failed receipt
            // leaves it unchanged and shows the server's message.
            if (receipt.Successful)
            {
                UpdateBalance(BankBalance - receipt.Amount, true);
                Manager.GUI.PopNotes.Create($"You have paid {userinfo.UserName} {FormatMoneyString(receipt.Amount)}", GUI.UIGlobals.UITheme.ClipManager.ico_lrg_economy);
            }
            else
            {
                Manager.GUI.PopNotes.Create($"Payment to {userinfo.UserName} has failed!\n{receipt.Message}", GUI.UIGlobals.UITheme.ClipManager.ico_lrg_economy);
            }
        }
        private void UserInfoPaymentReceipt_AsRecipient(BaseTaskEventArgs e)
        {
            Net_UserData userinfo = e.RequestObject as Net_UserData;
            NetResponse_PaymentReceipt receipt = e.PassObject as NetResponse_PaymentReceipt;
            // Adds the amount to the current balance; for example, a balance of 500 and a receipt
            // of 50 become 550.
            UpdateBalance(receipt.Amount);
            Manager.GUI.PopNotes.Create($"{userinfo.UserName} has paid you {FormatMoneyString(receipt.Amount)}\n{receipt.Message}", GUI.UIGlobals.UITheme.ClipManager.ico_lrg_economy);
        }

        //Network Requests
        internal void PayUser(Net_UserData userInfo, uint finalAmount, string message)
        {
            //check if enouth money
            if(finalAmount > BankBalance)
            {
                // This check uses the locally stored balance; the server's receipt decides the
                // final outcome.
                Manager.GUI.PopNotes.Create("Unable to make payment.\nNot enough funds!", GUI.UIGlobals.UITheme.ClipManager.ico_lrg_economy);
                return;
            }

            // The balance is not deducted when the request is sent; the deduction happens when the
            // successful receipt arrives.
            NetRequest_PayUser payInfo = new NetRequest_PayUser()
            {
                RecipientID = userInfo.UserID,
                Amount = finalAmount,
                Message = message
            };
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_PayUser(payInfo));
        }

        //Update Balance
        internal void SetInitialBalance(uint balance)
        {
            BankBalance = balance;
            // Listeners receive 0 as the previous balance for the first value.
            Event_BankBalanceChanged?.Invoke(0, BankBalance, FormatMoneyString(BankBalance));
        }
        private void UpdateBalance(uint amount, bool replace = false)
        {
            // With `replace` false the amount is a delta: a balance of 100 and an amount of 25
            // give 125. With `replace` true the amount becomes the balance.
            uint balance = amount;
            if (!replace) { balance += BankBalance; }
            // The event fires before `BankBalance` is assigned, so a handler that reads the
            // property still sees the previous value; the new one arrives as an argument.
            Event_BankBalanceChanged?.Invoke(BankBalance, balance, FormatMoneyString(balance)); // previous, new
            BankBalance = balance;
        }

        //format money string
        internal string FormatMoneyString(uint amount)
        {
            // "#,##0" groups thousands with the current culture's separator and always shows at
            // least one digit; for example, 1234567 gives "1,234,567 G$" and 0 gives "0 G$".
            return amount.ToString("#,##0") + CurrencyPostFix;
        }
    }
}
