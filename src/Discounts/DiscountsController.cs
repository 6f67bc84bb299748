/*
 * Keeps discounts parsed from profile data and, while its game object is active, polls them on a
 * coroutine at a fixed interval. Each poll starts discounts that are inside their dates and
 * allowed by the worker house level, then finishes those that no longer qualify, raising
 * NewDiscountStarted and DiscountFinished. At most one discount per class is active, and the
 * larger size wins. Initialize must run first because it creates the lists. ParseDiscountsData
 * fills the pool, and StartDiscounts begins polling.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

namespace Discounts
{
    public class DiscountsController : Singleton<DiscountsController>, IDiscountsController
    {
        public event System.Action<Discount> NewDiscountStarted;
        public event System.Action<Discount> DiscountFinished;
        
        private List<Discount> _discounts;
        private List<Discount> _activeDiscounts;
        /// <summary>
        /// Seconds between polls, default 3.
        /// </summary>
        private float _discountsCheckInterval;
        /// <summary>
        /// Set only through SetWorkerHouseLevel and reset to 0 by ReInitialize. With 0, neither
        /// worker class can start.
        /// </summary>
        private int _workerHouseLevel;
        
        public bool Verbose;

        /// <summary>
        /// Every other member reads the lists created here, so this call comes before all others.
        /// </summary>
        public void Initialize(float discountsCheckInterval = 3f)
        {
            _discounts = new List<Discount>();
            _activeDiscounts = new List<Discount>();
            _discountsCheckInterval = discountsCheckInterval;

            ReInitialize();
        }

        public void ReInitialize()
        {
            Log("reInitialize");

            // Listeners get a finish event for each active discount before the lists are cleared.
            foreach (var activeDiscount in _activeDiscounts)
            {
                Log("finishing discount by reset " + activeDiscount);
                OnDiscountFinished(activeDiscount);
            }

            _discounts.Clear();
            _activeDiscounts.Clear();
            _workerHouseLevel = 0;
            
            // Also deactivates the object, so polling stops until StartDiscounts is called.
            StopDiscounts();
        }
        
        /// <summary>
        /// Follows the path response → profile → discounts. A missing key or a non-string value
        /// returns quietly and leaves the current pool untouched.
        /// </summary>
        public void ParseDiscountsData(JsonData response)
        {
            Log("parsing discounts data");
            
            if (!response.Keys.Contains("profile"))
            {
                return;
            }

            var profileData = response["profile"];
            if (!profileData.Keys.Contains("discounts"))
            {
                return;
            }
            
            var discountsData = profileData["discounts"];
            
            if (!discountsData.IsString)
            {
                return;
            }

            ParseDiscountsData((string)discountsData);
        }

        /// <summary>
        /// Appends to the pool without clearing it. Calling ReInitialize first avoids carrying over
        /// old entries.
        /// </summary>
        public void ParseDiscountsData(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            // Each ';' entry is parsed on its own. A bad entry, including the empty one left by a
            // trailing ';', only logs a warning while the rest are still added.
            var strings = str.Split(';');

            foreach (var discountStr in strings)
            {
                try
                {
                    var discount = ParseDiscount(discountStr);
                    if (discount == null)
                    {
                        throw new System.Exception("Discount parser return null");
                    }
                    _discounts.Add(discount);
                    Log("discount added: " + discountStr);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Parse discount error: " + e);
                }
            }
        }

        public void StopDiscounts()
        {
            StopAllCoroutines();
            // Turning the object off also ends the coroutine loop, whose condition is
            // activeInHierarchy.
            gameObject.SetActive(false);
        }

        public void StartDiscounts()
        {
            gameObject.SetActive(true);
            StartCoroutine(StartDiscountsImpl());
        }

        private IEnumerator StartDiscountsImpl()
        {
            // The first check runs at once; later checks run every _discountsCheckInterval
            // seconds.
            while (gameObject.activeInHierarchy)
            {
                StartNewDiscounts();
                // Starting runs before finishing, so a discount that lapsed and one that replaces
                // it are handled in the same tick.
                CheckActiveDiscounts();

                yield return new WaitForSeconds(_discountsCheckInterval);
            }
        }

        /// <summary>
        /// Expects id|start|finish|class_size|duration with at least six '|' fields; the sixth
        /// field is not read. For example, "d1|1000|2000|worker2_30|60|x" gives class "worker2",
        /// size 30 and duration 60. A type without '_' or a non-integer field throws, and the
        /// caller logs it.
        /// </summary>
        private static Discount ParseDiscount(string str)
        {
            var strings = str.Split('|');
            if (strings.Length < 6)
            {
                throw new System.Exception("Incorrect discount string");
            }

            var id = strings[0];
            var dateStart = int.Parse(strings[1]);
            var dateFinish = int.Parse(strings[2]);
            var discountType = strings[3];
            var discountTypeParts = discountType.Split('_');
            var discountClass = discountTypeParts[0];
            var discountSize = int.Parse(discountTypeParts[1]);
            var duration = int.Parse(strings[4]);

            return new Discount(id, 
                TimeUtil.UnixToDateTime(dateStart), 
                TimeUtil.UnixToDateTime(dateFinish),
                discountType,
                discountClass,
                discountSize,
                duration);
        }

        /// <summary>
        /// A discount starts only if it is not already active, is usable now, and is strictly
        /// larger than both the active discount of its class and any candidate of that class chosen
        /// earlier in this pass. For example, with active real_10 and pool order real_20 then
        /// real_15: real_20 ends real_10 at once and becomes the candidate, and real_15 is skipped
        /// because 20 ≥ 15. Ties keep the existing discount.
        /// </summary>
        public void StartNewDiscounts()
        {
            var unixTimeInt32 = Singleton<TimeManager>.Instance.GetUnixTimeInt32();
            var dateTime = TimeUtil.UnixToDateTime(unixTimeInt32);

            var discountsStarting = new List<Discount>();
            
            foreach (var discount in _discounts)
            {
                if (_activeDiscounts.Contains(discount))
                {
                    continue;
                }
                
                if (!CanUseDiscountNow(discount, dateTime))
                {
                    continue;
                }

                var currentDiscount = GetActiveDiscountByClass(discount.DiscountClass);
                if (currentDiscount != null && currentDiscount.DiscountSize >= discount.DiscountSize)
                {
                    continue;
                }

                var inStartingDiscount = discountsStarting.FirstOrDefault((newDiscount) => newDiscount.DiscountClass == discount.DiscountClass);
                if (inStartingDiscount != null && inStartingDiscount.DiscountSize >= discount.DiscountSize)
                {
                    continue;
                }
                
                // The weaker active discount is removed and finished immediately, during the scan.
                if (currentDiscount != null)
                {
                    var index = _activeDiscounts.IndexOf(currentDiscount);

                    Log("finishing discount by higher new " + currentDiscount);

                    _activeDiscounts.RemoveAt(index);

                    OnDiscountFinished(currentDiscount);
                }

                // A candidate that is beaten later in the pass is dropped and never raises a start
                // event.
                if (inStartingDiscount != null)
                {
                    discountsStarting.RemoveAt(discountsStarting.IndexOf(inStartingDiscount));
                }
                
                discountsStarting.Add(discount);
            }

            // Starts are applied only after the whole pool is scanned, so each class ends up with
            // just its largest candidate.
            foreach (var discount in discountsStarting)
            {
                Log("starting discount " + discount);
                
                _activeDiscounts.Add(discount);
                OnNewDiscountStarted(discount);
            }
        }

        public void CheckActiveDiscounts()
        {
            var unixTimeInt32 = Singleton<TimeManager>.Instance.GetUnixTimeInt32();
            var dateTime = TimeUtil.UnixToDateTime(unixTimeInt32);

            // Walks backwards so that RemoveAt(i) does not skip the next element.
            for (var i = _activeDiscounts.Count - 1; i >= 0; i--)
            {
                var activeDiscount = _activeDiscounts[i];
                
                // A discount stays active only while inside its dates and while the worker house
                // level still allows its class.
                if (CanUseDiscountNow(activeDiscount, dateTime))
                {
                    continue;
                }
                
                Log("finishing discount " + activeDiscount);

                _activeDiscounts.RemoveAt(i);
                OnDiscountFinished(activeDiscount);
            }
        }

        public bool HasActiveDiscounts
        {
            get { return _activeDiscounts.Count > 0; }
        }

        /// <summary>
        /// Returns the first match. StartNewDiscounts keeps at most one active discount per class.
        /// </summary>
        public Discount GetActiveDiscountByClass(string discountClass)
        {
            return _activeDiscounts.FirstOrDefault((discount) => discount.DiscountClass == discountClass);
        }

        public ICollection<Discount> ActiveDiscounts
        {
            // Returns the live internal list, so changes made through it alter the controller's
            // state.
            get { return _activeDiscounts; }
        }

        public bool CanUseDiscountNow(Discount discount, System.DateTime dateTime)
        {
            return TimeUtil.IsTimeBetweenDates(dateTime, discount.DateStart, discount.DateFinish) && CanUseDiscount(discount);
        }

        public bool CanUseDiscount(Discount discount)
        {
            // For example, at level 1 only real and worker2 are usable; at level 3 only real and
            // worker3.
            switch (discount.DiscountClass)
            {
                case Discount.ClassReal:
                    return true;

                case Discount.ClassWorker2:
                    return _workerHouseLevel == 1;

                case Discount.ClassWorker3:
                    return _workerHouseLevel >= 2;
            }

            return false;
        }

        /// <summary>
        /// Does not start or finish anything itself. The new level takes effect at the next poll.
        /// </summary>
        public void SetWorkerHouseLevel(int workerHouseLevel)
        {
            _workerHouseLevel = workerHouseLevel;
        }

        protected virtual void OnNewDiscountStarted(Discount obj)
        {
            // Copying to a local keeps the null check and the call on the same delegate.
            var handler = NewDiscountStarted;
            if (handler != null) handler(obj);
        }

        protected virtual void OnDiscountFinished(Discount obj)
        {
            var handler = DiscountFinished;
            if (handler != null) handler(obj);
        }

        private void Log(string message)
        {
            // Only these log lines depend on Verbose; parse warnings are always written.
            if (!Verbose)
            {
                return;
            }
            Debug.Log("Discounts controller: " + message);
        }
    }
}
