using System;

namespace CALBETEC.Mercury.Components
{
    /// <summary>
    /// The delivery service's nudge endpoint: "look for new work".
    /// </summary>
    public interface IDPNudge
    {
        void Nudge();
    }

    /// <summary>
    /// The CP2 communication pool. Its lines tell it their state, and it reports the number of
    /// lines that are down (0: all up) as the communication status.
    /// </summary>
    public interface ICP2Nudge
    {
        void Nudge(CP2NudgeType nudgeType);

        int GetCommunicationStatus();
    }

    /// <summary>
    /// The phone-line listener (PLLS).
    /// </summary>
    public interface IPLLSNudge
    {
        void Nudge(PLLSNudgeType nudgeType);
    }

    /// <summary>
    /// The UDA agent, which transfers the UDA queue to Advantage.
    /// </summary>
    public interface IUDANudge
    {
        void Nudge(UDANudgeType nudgeType);
    }
}
