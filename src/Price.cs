using System.Collections.Generic;
using System.Xml;

/// <summary>
/// An amount of one resource; productId is an inventory id such as "coins", "food" or "real".
/// </summary>
public class Price
{
    public Price(string productId, long value)
    {
        this.productId = productId;
        this.value = value;
    }

    public string productId { get; private set; }

    public long value { get; private set; }

    /// <summary>
    /// Library XML shape: &lt;construction_price&gt;&lt;price value="coins" cnt="100"/&gt;...&lt;/construction_price&gt;, one child per price (name not checked), value = resource id, cnt = amount.
    /// Children that are not elements are skipped.
    /// </summary>
    public static Price[] CreateArrayFromXml(XmlNode node)
    {
        List<Price> prices = new List<Price>();
        for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlAttribute productAttribute = child.Attributes["value"];
            XmlAttribute countAttribute = child.Attributes["cnt"];
            prices.Add(new Price(productAttribute.Value, long.Parse(countAttribute.Value)));
        }
        return prices.ToArray();
    }
}
