/*
 * Sends process_purchase with the receipt, the price as a string, the ISO currency code under
 * "currency" and the discount.
 */
namespace Network.Packets
{
  public class ProcessPurchase : GameNetworkPacket
  {
    public ProcessPurchase(string receipt, string price, string isoCurrencyCode, int discount) : base("process_purchase")
    {
      AddField("receipt", receipt);
      AddField("price", price);
      AddField("currency", isoCurrencyCode);
      AddField("discount", discount);
    }
  }
}
