/*
 * Plays the game's sound effects and music from one manager object. Effects play as one-shots on a
 * single AudioSource. Music alternates between two sources: the silent one takes the new clip and
 * fades in while the audible one fades out, and then their roles swap. Looping playlists
 * reschedule themselves with Invoke after each clip's length, and every PlayMusic call cancels
 * those schedules and any running fade. Effect volume and mute act on the global AudioListener,
 * and mute flags persist in PlayerPrefs; music sources ignore the listener, so music has its own
 * volume and mute.
 */
using UnityEngine;
using System.Collections;



[PrefabAttribute("Prefabs/Managers/AudioManager")]
public class AudioManager : Singleton<AudioManager> 
{
	[Header("AudioSources")]	
	[SerializeField] AudioSource _soundSource;
	[SerializeField] AudioSource _music1Source;
	[SerializeField] AudioSource _music2Source;

 
	[Header("Sounds")]	
	[SerializeField] AudioClip _clickSound;
	[SerializeField] AudioClip _introThunderSound;

	[SerializeField] AudioClip _goldCollectSound;
	[SerializeField] AudioClip _foodCollectSound;
	[SerializeField] AudioClip _opalsCollectSound;

	[SerializeField] AudioClip _foodStealSound;
	[SerializeField] AudioClip _goldStealSound;
	[SerializeField] AudioClip _opalsStealSound;

	[SerializeField] AudioClip _constructionStartSound;
	[SerializeField] AudioClip _constructionCompleteSound;
	[SerializeField] AudioClip _upgradeBuildingStartSound;

	[SerializeField] AudioClip[] _swordHitSounds;
	[SerializeField] AudioClip[] _eagleAttackSounds;
	[SerializeField] AudioClip[] _elfAttackSounds;
	[SerializeField] AudioClip[] _mageAttackSounds;
	[SerializeField] AudioClip[] _trollAttackSounds;

	[SerializeField] AudioClip _cannonShotSound;
	[SerializeField] AudioClip _mortarShotSound;

	[SerializeField] AudioClip _explosionSound;
	
	[SerializeField] AudioClip[] _humanoidDeathSounds;
	[SerializeField] AudioClip[] _damageSounds;

	[SerializeField] AudioClip _battleStartSound;
	[SerializeField] AudioClip _battleStarSound;
	[SerializeField] AudioClip _fightWinSound;
	[SerializeField] AudioClip _fightLoseSound;


	[SerializeField] AudioClip _clanChallengeSound;
	[SerializeField] AudioClip _clanWarWinSound;
	[SerializeField] AudioClip _clanWarLoseSound;

	[SerializeField] AudioClip _buyRealSound;
	[SerializeField] AudioClip _buyResourcesSound;
	[SerializeField] AudioClip _buyTerritorySound;

	[SerializeField] AudioClip _levelUpSound;
	
	[SerializeField] AudioClip _warriorsReadySound;
	[SerializeField] AudioClip _unitDispatchSound;

	[SerializeField] AudioClip _missionCompleteSound;

	[SerializeField] AudioClip _spellResearchStart;

	[SerializeField] AudioClip _spellReady;

	[SerializeField] AudioClip _spellUpgradeFinished;

	[SerializeField] AudioClip _fireballSound;
	
	[SerializeField] AudioClip _hurricaneWindSound;

	#region internal consts 

	/// <summary>
	/// PlayerPrefs keys for the two mute flags. The stored int is 1 when the channel is audible and
	/// 0 when it is muted, and a missing key counts as audible.
	/// </summary>
	public const string PP_SOUND = "ef_sound";
    public const string PP_MUSIC = "ef_music";

	#endregion


	/// <summary>
	/// Time.time of the last accepted play for each rate-limited effect. The matching Play method
	/// drops any call that comes within 0.1 seconds of it, so a burst of calls in one moment of
	/// battle yields one sound.
	/// </summary>
	private float _lastSwordHitTime;
	private float _lastEagleAttackTime;
	private float _lastElfAttackTime;
	private float _lastMageAttackTime;
	private float _lastTrollAttackTime;
	private float _lastExplosionTime;
	private float _lastHumanoidDeathTime;
	private float _lastDamageSound;	
	private float _soundVolume;
	private float _musicVolume;

	
	/// <summary>
	/// _activeMusic is the source being heard and _inactiveMusic is the one that receives the next
	/// clip; the two swap at the end of each cross-fade.
	/// </summary>
	AudioSource _activeMusic;
	AudioSource _inactiveMusic;	
	/// <summary>
	/// True while a fade runs. During that time MusicVolume only stores its value, and the fade
	/// applies it to the new active source when it finishes.
	/// </summary>
	bool _crossFading;

	/// <summary>
	/// Fraction of the music volume faded per second. At 0.5 a cross-fade lasts 1 / 0.5 = 2
	/// seconds.
	/// </summary>
	[SerializeField] float _crossFadeRate = 0.5f;
	
	/// <summary>
	/// Length in seconds of the clip last passed to PlayMusic, or 0 for a null clip. The looping
	/// methods read it right after PlayMusic to schedule the next track.
	/// </summary>
	float _lastClipLength;
	
	/// <summary>
	/// Name of the looping playlist now running, used to ignore repeat requests for the same
	/// playlist. StopMusic sets it to null.
	/// </summary>
	string _currentPlayList;
		

	void Awake()
	{
		// Music ignores AudioListener volume and pause, so SoundVolume and SoundMute, which drive
		// the listener, reach only the effects source.
		_music1Source.ignoreListenerVolume = true;
		_music2Source.ignoreListenerVolume = true;
		_music1Source.ignoreListenerPause = true;
		_music2Source.ignoreListenerPause = true;
		_activeMusic = _music1Source;
		_inactiveMusic = _music2Source; 
		// Only the active source starts audible; the other waits at volume 0 for the first
		// cross-fade.
		_inactiveMusic.volume = 0;
		_crossFading = false;
		SoundVolume = 1;
		MusicVolume = 1;

		// A missing key reads as 1, so a first launch starts unmuted. The SoundMute and MusicMute
		// setters then write the flag straight back to PlayerPrefs.
		int mute = !PlayerPrefs.HasKey(PP_SOUND) ? 1 : PlayerPrefs.GetInt(PP_SOUND);		
		SoundMute = mute == 0;
		
		mute = !PlayerPrefs.HasKey(PP_MUSIC) ? 1 :  PlayerPrefs.GetInt(PP_MUSIC);
		MusicMute = mute == 0;
	
	}
 
	public float SoundVolume
	{
		get
		{
			return _soundVolume;
		}
		set
		{
			_soundVolume = value;
			// AudioListener.volume scales every source that does not ignore the listener.
			AudioListener.volume = _soundVolume;
		}
	}

	public bool SoundMute
	{
		get
		{		
			// Muting pauses the listener, so effects that are already playing are paused rather
			// than cut off.
			return AudioListener.pause;		
		}
		
		set
		{		
			AudioListener.pause = value;
            // The flag is saved inverted: muted stores 0 and audible stores 1.
            PlayerPrefs.SetInt(PP_SOUND, value ? 0 : 1);
		}
	}


	public float MusicVolume
	{
		get
		{
			return _musicVolume;
		}
		set
		{
			_musicVolume = value;
			// While a fade is animating the two sources, the new value waits and is applied by
			// CrossFadeMusic when the fade ends.
			if (_music1Source == null || _crossFading)
			{
				return;	
			}
			
			_music1Source.volume = _musicVolume;
			_music2Source.volume = _musicVolume;

		}
	}
	
	public bool MusicMute
	{
		get
		{
			// The setter keeps both sources' mute equal, so only the first source is read. Returns
			// false before the sources exist.
			return _music1Source != null && _music1Source.mute;		
		}
		
		set
		{
			if (_music1Source == null)
			{
				return;	
			}
			
			_music1Source.mute = value;	
			_music2Source.mute = value;
            PlayerPrefs.SetInt(PP_MUSIC, value ? 0 : 1);
		}
	}
	
	private void PlaySound(AudioClip clip)
	{		
        // Null clips are ignored, which is how PlaySteal's default case plays nothing. PlayOneShot
        // lets several effects overlap on one source.
        if (_soundSource != null && clip != null)
        {
            _soundSource.PlayOneShot(clip);       
        }
	}	
	
	private void PlayMusic(string musicResource)
	{
        PlayMusic(Resources.Load<AudioClip>(musicResource));
	}
	
	private void PlayMusic(AudioClip clip)
	{
		// Cancels every pending Invoke on this object, which ends any running playlist loop. A
		// looping caller reschedules itself after this returns.
		CancelInvoke();
		if (_crossFading)
		{
			// A fade cut short leaves both sources at partial volume. The new fade starts from
			// those levels, using whichever source is active at that moment.
			StopAllCoroutines();
			_crossFading = false;
		}
		
		// Set before the coroutine starts, so the caller's Invoke right after this call reads the
		// new clip's length.
		_lastClipLength = (clip != null ? clip.length : 0);		
		
		StartCoroutine(CrossFadeMusic(clip));		
	}
	
	/// <summary>
	/// Swaps to the silent source with no clip and stops the old source in the same frame, with no
	/// fade. _crossFading is held true across the swap, as it is in CrossFadeMusic.
	/// </summary>
	public void StopMusicImmediately()
	{
		_crossFading = true;
		
		_inactiveMusic.clip = null;
		_inactiveMusic.volume = 0;
		_inactiveMusic.Play();
 
		_activeMusic.volume = 0;
		_inactiveMusic.volume = _musicVolume;
	
		AudioSource temp = _activeMusic;
		_activeMusic = _inactiveMusic;
		_inactiveMusic = temp;
		_inactiveMusic.Stop();
		
		_crossFading = false;	
	}
	
	public void StopMusic()
	{
		// Clearing the playlist lets a later Play...Repeatedly call start its playlist again.
		// Passing a null clip fades the current music out.
		_currentPlayList = null;
		PlayMusic((AudioClip)null);	
	}
	
	IEnumerator CrossFadeMusic(AudioClip clip)
	{
		_crossFading = true;
		
		_inactiveMusic.clip = clip;
		_inactiveMusic.volume = 0;
		_inactiveMusic.Play();
	
		// The step is scaled by the music volume, so a fade takes the same time at any volume. For
		// example, volume 0.8 with rate 0.5 moves 0.4 per second, so 0.8 / 0.4 = 2 seconds.
		float scaledRate = _musicVolume * _crossFadeRate;
		while (_activeMusic.volume > 0)
		{
			_activeMusic.volume -= scaledRate * Time.deltaTime;
			_inactiveMusic.volume += scaledRate * Time.deltaTime;
			yield return null;
		}
		
		AudioSource temp = _activeMusic;
		_activeMusic = _inactiveMusic;
		_inactiveMusic = temp;
		_inactiveMusic.Stop();
		// Sets the exact target volume, because the stepwise rise can end above or below it.
		_activeMusic.volume = _musicVolume;
		
		_crossFading = false;
	}	
	
	public void PlayHomeMusicRepeatedly()
	{
		// Returns early if the home playlist is already running, so repeated calls don't restart
		// the track.
		if (_currentPlayList == "home")
		{
			return;
		}
		
		_currentPlayList = "home";			
		PlayHomeMusicLoop();
	}
	
	private void PlayHomeMusicLoop()
	{
		// Each pass starts a track and then schedules itself after that track's length.
		// PlayMusic's CancelInvoke has already cleared the previous schedule.
		PlayMainMusic();		
		Invoke("PlayHomeMusicLoop" , _lastClipLength);
	}
	
	public  void PlayMainMusic()
	{
		// Picks either track with roughly even odds.
		PlayMusic(Random.value > 0.5f ? "Music/MainMusic" : "Music/AlternativeMusic");
	}

	public void PlayIntroMusic()
	{
		PlayMusic("Music/IntroMusic");
		
		// Scheduled 2 seconds before the intro ends, so the second track's cross-fade begins while
		// the intro is still playing.
		Invoke("PlayIntroMusic2Repeatedly", _lastClipLength -2);
		
	}
	

	public void PlayIntroMusic2Repeatedly()
	{
		PlayMusic("Music/Intro2Music");
		// Repeats until a later PlayMusic call cancels the Invoke.
		Invoke("PlayIntroMusic2Repeatedly", _lastClipLength);
	}	
	
	public void PlayHomeClanwarMusicRepeatedly()
	{
		// Uses the same guard-and-loop pattern as the home playlist, keyed by its own playlist
		// name.
		if (_currentPlayList == "PlayMainClanwarMusic")
		{
			return;
		}
		
		_currentPlayList = "PlayMainClanwarMusic";			
		PlayHomeClanwarMusicLoop();
	}
	
	private void PlayHomeClanwarMusicLoop()
	{
		PlayMainClanwarMusic();
		Invoke("PlayHomeClanwarMusicLoop" , _lastClipLength);
	}
	
	void PlayMainClanwarMusic()
	{
		PlayMusic("Music/ClanWarMusic");
	}
	
	public void PlayFightMusicRepeatedly()
	{
		// Same guard-and-loop pattern, keyed by "FightMusic".
		if (_currentPlayList == "FightMusic")
		{
			return;
		}
		
		_currentPlayList = "FightMusic";			
		PlayFightMusicLoop();
	}
	
	private void PlayFightMusicLoop()
	{
		PlayFightMusic();
		Invoke("PlayFightMusicLoop" , _lastClipLength);
	}
	
	void PlayFightMusic()
	{
		PlayMusic("Music/FightMusic");
	}	
	
	public void PlayChallengeMusicRepeatedly()
	{
		// Same guard-and-loop pattern, keyed by "challenge".
		if (_currentPlayList == "challenge")
		{
			return;
		}
		
		_currentPlayList = "challenge";			
		PlayChallengeMusicLoop();
	}
	
	private void PlayChallengeMusicLoop()
	{
		PlayChallengeMusic();
		Invoke("PlayChallengeMusicLoop" , _lastClipLength);
	}
	
	void PlayChallengeMusic()
	{
		PlayMusic("Music/ChallengePrepareMusic");
	}
	
	
	public void PlayClanWarFightMusicRepeatedly()
	{
		// Same guard-and-loop pattern, keyed by "ClanWarFightMusic".
		if (_currentPlayList == "ClanWarFightMusic")
		{
			return;
		}
		
		_currentPlayList = "ClanWarFightMusic";			
		PlayClanWarFightMusicLoop();
	}
	
	private void PlayClanWarFightMusicLoop()
	{
		PlayClanWarFightMusic();
		Invoke("PlayClanWarFightMusicLoop" , _lastClipLength);
	}
	
	void PlayClanWarFightMusic()
	{
		PlayMusic("Music/ClanWarFightMusic");				
	}
	
	public void PlayClick()
	{
		PlaySound(_clickSound);
	}

	public void PlayCollectProduct(string productId)
	{
		switch (productId)
		{
			case "coins":
				PlayCollectGold();			
				break;
			case "food":
				PlayCollectFood();			
				break;
			case "opals":
				PlayCollectOpals();			
				break;
			// Unknown product ids fall back to the click sound.
			default:
				PlayClick();			
				break;
		}
	}
	
	private void PlayCollectGold()
	{		
		PlaySound(_goldCollectSound);
	}

	private void PlayCollectFood()
	{		
		PlaySound(_foodCollectSound);
	}	

	public void PlayUpgradeBuildingStart()
	{
		PlaySound(_upgradeBuildingStartSound);
	}

	
	public void PlayRandomSwordHit()
	{
		float time = Time.time;
		// A call less than 0.1 s after the last accepted one is dropped, and the timestamp moves
		// only on accepted calls. For example, calls at 1.00, 1.05 and 1.12 play at 1.00 and 1.12.
		if (time - _lastSwordHitTime < 0.1f)
		{
			return;
		}	
		
		// Random.Range with int bounds excludes the upper bound, so it picks an index from 0 to
		// Length − 1.
		PlaySound(_swordHitSounds[Random.Range(0, _swordHitSounds.Length)]);
		_lastSwordHitTime = time;
	} 
	
	public void PlayRandomEagleAttack()
	{
		float time = Time.time;
		if (time - _lastEagleAttackTime < 0.1f)
		{
			return;
		}	

		PlaySound(_eagleAttackSounds[Random.Range(0, _eagleAttackSounds.Length)]);
		_lastEagleAttackTime = time;
	} 

	public void PlayRandomElfAttack()
	{
		float time = Time.time;
		if (time - _lastElfAttackTime < 0.1f)
		{
			return;
		}	


		PlaySound(_elfAttackSounds[Random.Range(0, _elfAttackSounds.Length)]);
		_lastElfAttackTime = time;
	} 
	
	public void PlayRandomMageAttack()
	{
		float time = Time.time;
		if (time - _lastMageAttackTime < 0.1f)
		{
			return;
		}	

		PlaySound(_mageAttackSounds[Random.Range(0, _mageAttackSounds.Length)]);
		_lastMageAttackTime = time;
	} 

	public void PlayRandomTrollAttack()
	{
		float time = Time.time;
		if (time - _lastTrollAttackTime < 0.1f)
		{
			return;
		}	


		PlaySound(_trollAttackSounds[Random.Range(0, _trollAttackSounds.Length)]);
		_lastTrollAttackTime = time;
	} 


	public void PlayExplosion()
	{
		float time = Time.time;
		if (time - _lastExplosionTime < 0.1f)
		{
			return;
		}			
		PlaySound(_explosionSound);
		_lastExplosionTime = time;
	}


	public void PlaySmallExplosion()
	{
		// Shares the damage-sound pool and its rate limit instead of using a clip of its own.
		PlayRandomDamageSound();
	}

	public void PlayCannonShot()
	{		
		PlaySound(_cannonShotSound);				
	}
	
	public void PlayRandomHumanoidDeathSound()
	{
		float time = Time.time;
		if (time - _lastHumanoidDeathTime < 0.1f)
		{
			return;
		}							
		PlaySound(_humanoidDeathSounds[Random.Range(0, _humanoidDeathSounds.Length)]);
		_lastHumanoidDeathTime = time;
	}
	
	public void PlayRandomDamageSound()
	{
		float time = Time.time;
		// Same 0.1-second limit as the other random effects, tracked in its own timestamp.
		if (time - _lastDamageSound < 0.1f)
		{
			return;
		}							
		PlaySound(_damageSounds[Random.Range(0, _damageSounds.Length)]);
		_lastDamageSound = time;
	}
	
	
	public void PlayWin()
	{	
		PlaySound(_fightWinSound);
	}
	
	public void PlayLose()
	{
		PlaySound(_fightLoseSound);
	}	
	
	public void PlayClanwarWin()
	{	
		PlaySound(_clanWarWinSound);
	}
	
	public void PlayClanwarLose()
	{
		PlaySound(_clanWarLoseSound);
	}		
	
	public void PlayBattleStart()
	{
		PlaySound(_battleStartSound);		
	}

	public void PlayBuyReal()
	{
		PlaySound(_buyRealSound);		
	}
	
	public void PlayBuyResources()
	{
		PlaySound(_buyResourcesSound);		
	}
	
	public void PlayBuyTerritory()
	{
		PlaySound(_buyTerritorySound);		
	}
	
	public void PlayClanChallenge()
	{
		PlaySound(_clanChallengeSound);		
	}

	public void PlayCollectOpals()
	{
		PlaySound(_opalsCollectSound);
	}

	public void PlayConstructionStart()
	{
		PlaySound(_constructionStartSound);		
	}

	public void PlayBattleStar()
	{
		PlaySound(_battleStarSound);
	}

	public void PlayFinishBuilding()
	{
		PlaySound(_constructionCompleteSound);		
	}

	public void PlayLevelUp()
	{		
		PlaySound(_levelUpSound);		
	}
		
	public void PlayMortarShot()
	{		
		PlaySound(_mortarShotSound);	
	}
	 
	public void PlaySteal(string productId)
	{
		switch (productId)
		{
			case "coins":
				PlaySound(_goldStealSound);
				break;
			case "food":
				PlaySound(_foodStealSound);
				break;
			case "opals":
				PlaySound(_opalsStealSound);
				break;
			// Unlike PlayCollectProduct, unknown ids fall through to PlaySound(null), which plays
			// nothing.
			default:
				PlaySound(null);
				break;
		}
	}
		
	public void PlayWarriorsReady()
	{
		PlaySound(_warriorsReadySound);
	}

	public void PlayThunder()
	{
		PlaySound(_introThunderSound);
	}

	public void PlayUnitDispatch()
	{
		PlaySound(_unitDispatchSound);
	}
	
	public void PlayMissionComplete()
	{
		PlaySound(_missionCompleteSound);
	}

	public void PlayFireball()
	{
		PlaySound(_fireballSound);
	}

	public void PlayHurricaneSound()
	{
		PlaySound(_hurricaneWindSound);
	}



	public void PlaySpellStartResearch()
	{
		PlaySound(_spellResearchStart);
	}

	public void PlaySpellReady()
	{
		PlaySound(_spellReady);
	}

	public void PlaySpellUpgradeDone()
	{
		PlaySound(_spellUpgradeFinished);
	}
}
