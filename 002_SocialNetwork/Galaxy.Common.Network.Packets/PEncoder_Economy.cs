/*
 * Encodes the economy messages: a bank balance, a request to pay another user, and a payment
 * receipt. Each Build method sizes the packet (2 base bytes plus its fields), writes the fields in
 * order and calls AssertSizeMatched. The Read method reads the fields back in the same order.
 */
using System.Text;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Economy
    {
        public NetworkPacket Build_BankBalance(Net_EconomyBalance pRequest)
        {
            // 6 = 2 base bytes + the 4-byte UInt32 balance; with no strings, the size never
            // varies.
            NetworkPacket result = new NetworkPacket(Enum_Service.Economy, (byte)Enum_PackEconomy.BankBalance, 6);

            result.PWriter.Write_UInt32(pRequest.BankBalance);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public Net_EconomyBalance Read_BankBalance(NetworkPacket packet)
        {
            Net_EconomyBalance pResponse = new Net_EconomyBalance();

            pResponse.BankBalance = packet.PReader.Read_UInt32();

            return pResponse;
        }

        public NetworkPacket BuildRequest_PayUser(NetRequest_PayUser pRequest)
        {
            // 24 = 2 base + RecipientID (16) + Amount (4) + message prefix (2). A null Message
            // makes GetByteCount throw, so "no message" has to be an empty string.
            int sizeExpected = 24 + System.Text.Encoding.UTF8.GetByteCount(pRequest.Message);

            NetworkPacket result = new NetworkPacket(Enum_Service.Economy, (byte)Enum_PackEconomy.RequestPayUser, sizeExpected);

            result.PWriter.Write_GUID(pRequest.RecipientID);
            result.PWriter.Write_UInt32(pRequest.Amount);
            result.PWriter.Write_String(pRequest.Message);


            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetRequest_PayUser ReadRequest_PayUser(NetworkPacket packet)
        {
            NetRequest_PayUser pResponse = new NetRequest_PayUser();

            pResponse.RecipientID = packet.PReader.Read_GUID();
            pResponse.Amount = packet.PReader.Read_UInt32();
            pResponse.Message = packet.PReader.Read_String();


            return pResponse;
        }

        public NetworkPacket BuildResponse_PaymentReceipt(NetResponse_PaymentReceipt pResponse)
        {
            // 57 = 2 base + three GUIDs (48) + Successful (1) + Amount (4) + message prefix (2); a
            // 10-byte message gives 67.
            int sizeExpected = 57 + System.Text.Encoding.UTF8.GetByteCount(pResponse.Message);

            NetworkPacket result = new NetworkPacket(Enum_Service.Economy, (byte)Enum_PackEconomy.ResponseReceipt, sizeExpected);

            result.PWriter.Write_GUID(pResponse.TransactionID);
            result.PWriter.Write_GUID(pResponse.SenderID);
            result.PWriter.Write_GUID(pResponse.RecipientID);
            result.PWriter.Write_Bool(pResponse.Successful);
            result.PWriter.Write_UInt32(pResponse.Amount);
            result.PWriter.Write_String(pResponse.Message);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        /// <summary>
        /// Successful sits between the GUIDs and Amount, so it must be read there; reading Amount
        /// first would take the bool byte as part of the number.
        /// </summary>
        public NetResponse_PaymentReceipt ReadResponse_PaymentReceipt(NetworkPacket packet)
        {
            NetResponse_PaymentReceipt pResponse = new NetResponse_PaymentReceipt();

            pResponse.TransactionID = packet.PReader.Read_GUID();
            pResponse.SenderID = packet.PReader.Read_GUID();
            pResponse.RecipientID = packet.PReader.Read_GUID();
            pResponse.Successful = packet.PReader.Read_Bool();
            pResponse.Amount = packet.PReader.Read_UInt32();
            pResponse.Message = packet.PReader.Read_String();

            return pResponse;
        }

    }
}
