using System;

namespace CALBETEC.Mercury.Components.Marketing
{
    /// <summary>
    /// CAMPAIGN_STATUS_TYP_ID of a campaign.
    /// </summary>
    public enum CampaignStatusType
    {
        READY = 2
    }
}
