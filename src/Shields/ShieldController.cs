using System;
using Interfaces;

namespace Shields
{
    /// <summary>
    /// Holds the player's shield, raises OnShieldStart when an active shield is set or bought and
    /// OnShieldIsOver once when its time runs out.
    /// </summary>
    public class ShieldController : Singleton<ShieldController>, IShieldController
    {
        private const string ResourcePrefix = "shield_";

        public event Action OnShieldStart;
        public event Action OnShieldIsOver;

        private TimeManager _time;
        private ShieldData _shieldData;
        private bool _wasActive;

        public void Initialize(TimeManager time)
        {
            _time = time;
        }

        /// <summary>
        /// Forgets the shield without raising events.
        /// </summary>
        public void ReInitialize()
        {
            _shieldData = null;
            _wasActive = false;
        }

        /// <summary>
        /// Setting data with an active shield raises OnShieldStart; null just clears it.
        /// </summary>
        public ShieldData ShieldData
        {
            get { return _shieldData; }
            set
            {
                _shieldData = value;
                _wasActive = IsShieldActive;
                if (_wasActive && OnShieldStart != null)
                {
                    OnShieldStart();
                }
            }
        }

        public bool IsShieldActive
        {
            get
            {
                return _shieldData != null && _shieldData.shield != null && _shieldData.shield.id != 0 &&
                    _shieldData.finishTime > Now;
            }
        }

        /// <summary>
        /// Time still left on an active shield carries over to the new one. The current data object
        /// is updated in place, so holders of it see the new shield.
        /// </summary>
        public void AddShield(Shield shield)
        {
            int timeLeft = shield.duration + (IsShieldActive ? _shieldData.finishTime - Now : 0);
            if (_shieldData == null)
            {
                ShieldData = new ShieldData(shield, timeLeft);
                return;
            }
            _shieldData.Set(shield, timeLeft);
            ShieldData = _shieldData;
        }

        public bool IsValidShieldId(string resourceId)
        {
            return ParseShield(resourceId) != null;
        }

        public void AddShield(string resourceId)
        {
            Shield shield = ParseShield(resourceId);
            if (shield == null)
            {
                throw new Exception("Invalid shield id " + resourceId);
            }
            AddShield(shield);
        }

        private void Update()
        {
            if (_wasActive && !IsShieldActive)
            {
                _wasActive = false;
                if (OnShieldIsOver != null)
                {
                    OnShieldIsOver();
                }
            }
        }

        private int Now
        {
            get { return (_time != null ? _time : Singleton<TimeManager>.Instance).GetUnixTimeInt32(); }
        }

        private static Shield ParseShield(string resourceId)
        {
            int id;
            if (resourceId == null || !resourceId.StartsWith(ResourcePrefix) ||
                !int.TryParse(resourceId.Substring(ResourcePrefix.Length), out id) || id == 0)
            {
                return null;
            }
            return Shield.GetShieldById(id);
        }
    }
}
