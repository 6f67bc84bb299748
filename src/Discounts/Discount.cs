/*
 * One timed discount: its id, start and finish times, full type string, class, size and duration.
 */
using System;

namespace Discounts
{
    public class Discount
    {
        /// <summary>
        /// The only classes CanUseDiscount accepts; any other class string is never usable.
        /// </summary>
        public const string ClassReal = "real";
        public const string ClassWorker2 = "worker2";
        public const string ClassWorker3 = "worker3";
        
        public string Id;
        public DateTime DateStart;
        public DateTime DateFinish;
        /// <summary>
        /// The whole class_size text. For example, "real_20" gives DiscountClass "real" and
        /// DiscountSize 20.
        /// </summary>
        public string DiscountType;
        public string DiscountClass;
        public int DiscountSize;
        public int Duration;

        public Discount(string id, DateTime dateStart, DateTime dateFinish, string discountType, string discountClass, int discountSize, int duration)
        {
            Id = id;
            DateStart = dateStart;
            DateFinish = dateFinish;
            DiscountType = discountType;
            DiscountClass = discountClass;
            DiscountSize = discountSize;
            Duration = duration;
        }
    }
}
