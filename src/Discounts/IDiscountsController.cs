using LitJson;

namespace Discounts
{
    /// <summary>
    /// Timed discounts from the profile: parsing, the check loop and the active discount per class.
    /// </summary>
    public interface IDiscountsController
    {
        event System.Action<Discount> NewDiscountStarted;
        event System.Action<Discount> DiscountFinished;

        void ParseDiscountsData(JsonData response);

        void StartDiscounts();

        void ReInitialize();

        Discount GetActiveDiscountByClass(string discountClass);

        bool CanUseDiscount(Discount discount);
    }
}
