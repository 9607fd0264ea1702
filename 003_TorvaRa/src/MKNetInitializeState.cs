using System;
using TorvaRa;
using TorvaRa.Networking.UserIdentification;

/// <summary>
/// Entered on load and on every resume: makes sure there is a server user, then moves on to the
/// passive rewards. onInitialUserCreation tells when a user was got or created here.
/// </summary>
public class MKNetInitializeState : State
{
    public static event Action onInitialUserCreation;

    public MKNetInitializeState() { }

    public override void Enter()
    {
        if (MKUserID.CurrentUser == null)
        {
            InitOnDemand();
        }
    }

    public override void Execute()
    {
        Exit();
    }

    public override void Exit()
    {
        house.StateMachine.ChangeState(new PassiveRewardsState());
    }

    public static void InitOnDemand()
    {
        MKLog.Log("[MKNetInitializeState] User is null, initializing MKNet with RecoverOrCreateNew");
        MKUserID.Initialize(MKUserID.InitMode.RecoverOrCreateNew, (success) =>
        {
            if (success && onInitialUserCreation != null)
            {
                onInitialUserCreation();
            }
        });
    }
}
