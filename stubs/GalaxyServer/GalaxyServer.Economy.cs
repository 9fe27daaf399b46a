// Stand-in for Galaxy's universe server: the economy service, balances and payments.
using System;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Economy EconomyEncoder = new PEncoder_Economy();

        private void Economy_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackEconomy)packet.PacketType)
            {
                case Enum_PackEconomy.RequestPayUser:
                    NetRequest_PayUser request = EconomyEncoder.ReadRequest_PayUser(packet);
                    PayUser(session, request);
                    break;
            }
        }

        /// <summary>
        /// Moves the amount from the payer's account to the recipient's and sends both the receipt. The receipt is all
        /// each viewer gets for the payment: each moves its own shown balance by the amount.
        /// </summary>
        private void PayUser(Session session, NetRequest_PayUser request)
        {
            Account payer = session.Account;
            Account payee = AccountByID(request.RecipientID);
            NetResponse_PaymentReceipt receipt = new NetResponse_PaymentReceipt
            {
                TransactionID = Guid.NewGuid(),
                SenderID = payer.UserID,
                RecipientID = request.RecipientID,
                Amount = request.Amount,
                Message = request.Message
            };
            lock (Lock)
            {
                if (payee == null || payee == payer) { receipt.Message = "Unknown recipient"; }
                else if (request.Amount == 0 || request.Amount > payer.Balance) { receipt.Message = "Not enough funds"; }
                else
                {
                    payer.Balance -= request.Amount;
                    payee.Balance += request.Amount;
                    receipt.Successful = true;
                }
            }

            NetworkPacket receiptPacket = EconomyEncoder.BuildResponse_PaymentReceipt(receipt);
            SendToUser(payer, receiptPacket);
            if (receipt.Successful) { SendToUser(payee, receiptPacket); }
        }
    }
}
