/*
 * Grants a quantity of a hardware material: either a given one, or one picked at random from
 * HardwareManager's list. A location can be attached. Whether a missing location blocks the reward
 * depends on which constructor ran, through the ignoreLocation flag. ApplyWithParticles adds the
 * hardware and then spawns a storm drawn with that hardware.
 */
using TorvaRa;

[System.Serializable]
public class HardwareReward : BaseReward 
{
    [UnityEngine.SerializeField] private MaterialItem hardware;
    [UnityEngine.SerializeField] private LocationItem location;

    /// <summary>
    /// True only after the hardware-only constructor. The other constructors leave it false, so a
    /// null location there makes ApplyReward add nothing.
    /// </summary>
    [UnityEngine.SerializeField] private bool ignoreLocation;

    public HardwareReward(PlayerReward reward, MaterialItem hardware) : 
        base (reward)
    {
        this.hardware = hardware;
        this.location = null;
        ignoreLocation = true;
    }

    public HardwareReward(PlayerReward reward, MaterialItem hardware, LocationItem location) : 
        base(reward)
    {
        this.hardware = hardware;
        this.location = location;
    }
    
    public HardwareReward(PlayerReward reward,LocationItem location)
        : base(reward)
    {
        this.location = location;
        var hardwares = HardwareManager.Instance.AllHardware;
        // The int overload of Random.Range excludes the upper bound; with three items, Range(0, 3)
        // yields 0, 1 or 2.
        this.hardware = hardwares[UnityEngine.Random.Range(0, hardwares.Count)];
    }

    public MaterialItem Hardware
    {
        get { return hardware; }
    }

    public LocationItem Location
    {
        get { return location; }
    }
    
    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        return ManagedSprite.GetParameterWrapper(this.Hardware, SpriteManager.TransparentSprite);
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // Example: built with hardware and a null location, nothing is added; built with hardware
        // only, the null location is ignored.
        if (this.location == null && !ignoreLocation)
        {
            return;
        }
        
        // Adds reward.amount units of the chosen hardware.
        HardwareManager.Instance.AddHardware(this.hardware, reward.amount);
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
        
        Singleton<ParticleStorms>.Instance.SpawnHardwareStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount), hardware);
    }
}
