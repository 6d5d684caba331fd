/*
 * Serializable ad network entry, a name and a URL, listed per A/B group.
 */
using System;

[Serializable]
public class NetworkInfo
{
    public string NetworkName;
    public string NetworkURL;
}
