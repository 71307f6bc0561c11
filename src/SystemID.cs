/*
 * Provides an id for this install. It reuses the id stored in SettingsFile; if none is stored, it
 * takes Unity's deviceUniqueIdentifier. If that is six characters or shorter, it hashes it
 * together with the current time and many hardware properties. A newly built id is saved back, so
 * later runs reuse it.
 */
using UnityEngine;
using System;
using System.Text;

class SystemID
{
	readonly private string m_hashId;

	public SystemID(SettingsFile _cache)
	{
		string id = _cache.UniqueId;
		// Only a non-empty stored id is reused.
		if (id != string.Empty)
		{
			m_hashId = id;
		}
		else
		{
            m_hashId = SystemInfo.deviceUniqueIdentifier;
            // Short identifiers are replaced by a hash, and the tick count makes the hash differ
            // even between devices with identical hardware.
            if (m_hashId.Length <= 6)
            {
                StringBuilder sb = (new StringBuilder()).Append(SystemInfo.deviceUniqueIdentifier)
				.Append(DateTime.UtcNow.Ticks)
				.Append(SystemInfo.deviceName)
				.Append(SystemInfo.deviceType)
				.Append(SystemInfo.deviceModel)
				.Append(SystemInfo.graphicsDeviceID)
				.Append(SystemInfo.graphicsDeviceName)
				.Append(SystemInfo.graphicsDeviceVendor)
				.Append(SystemInfo.graphicsDeviceVendorID)
				.Append(SystemInfo.graphicsDeviceVersion)
				.Append(SystemInfo.graphicsMemorySize)
				.Append(SystemInfo.graphicsPixelFillrate)
				.Append(SystemInfo.graphicsShaderLevel)
				.Append(SystemInfo.maxTextureSize)
				.Append(SystemInfo.npotSupport)
				.Append(SystemInfo.operatingSystem)
				.Append(SystemInfo.processorCount)
				.Append(SystemInfo.processorType)
				.Append(SystemInfo.systemMemorySize)
				.Append(Screen.dpi);
                m_hashId = EX.Misc.GetHashString(sb.ToString());
            }
            _cache.UniqueId = m_hashId;
		}
	}

	public string HashId { get { return m_hashId; } }
}
