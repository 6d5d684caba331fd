using System;
using System.Collections.Generic;

/// <summary>
/// One group of an A/B test in the settings, with the ad networks shown to that group.
/// </summary>
[Serializable]
public class ABTestGroupInfo
{
    public int ABTestGroupID;
    public List<NetworkInfo> NetworksInfoList;
}
