/*
 * Plain data classes for a balance, a payment request and its receipt.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class Net_EconomyBalance
    {
        public UInt32 BankBalance;
    }

    public class NetRequest_PayUser
    {
        public Guid RecipientID;
        /// <summary>
        /// Unsigned, so an amount can't be negative; the largest is 4,294,967,295.
        /// </summary>
        public UInt32 Amount;
        public String Message;
    }

    public class NetResponse_PaymentReceipt
    {
        public Guid TransactionID;
        public Guid SenderID;
        public Guid RecipientID;
        public Boolean Successful;
        public UInt32 Amount;
        public String Message;
    }
}
