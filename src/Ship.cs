/*
 * Plays weapon sounds for a ship, merging the requests made before each Update into at most one
 * playback per sound. Laser, missile, torpedo and mine requests are one-shots, cleared once
 * played. Melee, beam, beam contact, flame and spray are looping groups: each is started once and
 * then stopped in the first Update that finds no new request. OnDestroy stops any looping group
 * still running, and Export builds a blueprint by walking down from the root unit.
 */
using UnityEngine;

public class Ship : Cluster {

  /// <summary>
  /// Each play flag is a request set by a Play method and cleared in Update. Each playing flag
  /// records that a looping group was started and still needs stopping.
  /// </summary>
  bool playLaserSound = false;
  int playLaserLevel;
  bool playMissileSound = false;
  bool playTorpedoSound = false;
  bool playMineSound = false;
  bool playMeleeSound = false;
  bool playingMeleeSound = false;
  bool playBeamSound = false;
  bool playingBeamSound = false;
  bool playBeamContactSound = false;
  bool playingBeamContactSound = false;
  bool playFlameSound = false;
  bool playingFlameSound = false;
  bool playSpraySound = false;
  bool playingSpraySound = false;

  protected override void Update() {
    base.Update();

    if (playLaserSound) {
      // The highest requested level picks the sound by integer division: levels 0 to 2 give "Laser
      // Level 1", and levels 3 to 5 give "Laser Level 2".
      var laserSoundName = "Laser Level " + (playLaserLevel / 3 + 1);
      MasterAudio.PlaySound3DAtTransformAndForget(laserSoundName, transform);
      playLaserSound = false;
      // Reset so that the next batch of requests takes its maximum from scratch.
      playLaserLevel = 0;
    }

    if (playMissileSound) {
      MasterAudio.PlaySound3DAtTransformAndForget("Missile", transform);
      playMissileSound = false;
    }

    if (playTorpedoSound) {
      MasterAudio.PlaySound3DAtTransformAndForget("Torpedo", transform);
      playTorpedoSound = false;
    }

    if (playMineSound) {
      MasterAudio.PlaySound3DAtTransformAndForget("Mine", transform);
      playMineSound = false;
    }

    // Requests on back-to-back frames don't restart the sound, because playingMeleeSound stays
    // true until an Update passes with no request.
    if (playMeleeSound) {
      if (!playingMeleeSound) {
        MasterAudio.PlaySound3DAtTransformAndForget("Melee", transform);
        playingMeleeSound = true;
      }
      playMeleeSound = false;
    }
    else if(playingMeleeSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Melee");
      playingMeleeSound = false;
    }

    if (playBeamSound) {
      if (!playingBeamSound) {
        MasterAudio.PlaySound3DAtTransformAndForget("Beam", transform);
        playingBeamSound = true;
      }
      playBeamSound = false;
    }
    else if (playingBeamSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Beam");
      playingBeamSound = false;
    }
    
    if (playBeamContactSound) {
      if (!playingBeamContactSound) {
        MasterAudio.PlaySound3DAtTransformAndForget("BeamContact", transform);
        playingBeamContactSound = true;
      }
      playBeamContactSound = false;
    }
    else if (playingBeamContactSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "BeamContact");
      playingBeamContactSound = false;
    }
    
    if (playFlameSound) {
      if (!playingFlameSound) {
        MasterAudio.PlaySound3DAtTransformAndForget("Flame", transform);
        playingFlameSound = true;
      }
      playFlameSound = false;
    }
    else if (playingFlameSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Flame");
      playingFlameSound = false;
    }
    
    if (playSpraySound) {
      if (!playingSpraySound) {
        MasterAudio.PlaySound3DAtTransformAndForget("Spray", transform);
        playingSpraySound = true;
      }
      playSpraySound = false;
    }
    else if (playingSpraySound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Spray");
      playingSpraySound = false;
    }
  }

  public void PlayLaserSound(int level) {
    playLaserSound = true;
    // Several lasers firing before one Update produce a single sound, chosen by the strongest of
    // them.
    playLaserLevel = Mathf.Max(playLaserLevel, level);
  }

  /// <summary>
  /// The level argument is ignored here and in the other non-laser Play methods.
  /// </summary>
  public void PlayMissileSound(int level) {
    playMissileSound = true;
  }

  public void PlayTorpedoSound(int level) {
    playTorpedoSound = true;
  }

  public void PlayMineSound(int level) {
    playMineSound = true;
  }

  public void PlayMeleeSound(int level) {
    playMeleeSound = true;
  }

  public void PlayBeamSound(int level) {
    playBeamSound = true;
  }

  public void PlayBeamContactSound(int level) {
    playBeamContactSound = true;
  }

  public void PlayFlameSound(int level) {
    playFlameSound = true;
  }

  public void PlaySpraySound(int level) {
    playSpraySound = true;
  }

  /// <summary>
  /// Stops every looping group still marked as playing, the same cleanup Update does when requests
  /// stop.
  /// </summary>
  void OnDestroy() {
    if (playingMeleeSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Melee");
      playingMeleeSound = false;
    }

    if (playingBeamSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Beam");
      playingBeamSound = false;
    }
    if (playingBeamContactSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "BeamContact");
      playingBeamContactSound = false;
    }
    if (playingFlameSound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Flame");
      playingFlameSound = false;
    }
    if (playingSpraySound) {
      MasterAudio.StopSoundGroupOfTransform(transform, "Spray");
      playingSpraySound = false;
    }
  }

  public ShipBlueprint Export() {
    ShipBlueprint bp = new ShipBlueprint();
    GetRootUnit().Export(bp);
    return bp;
  }
} 
