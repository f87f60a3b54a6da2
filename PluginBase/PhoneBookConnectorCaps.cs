/*
 * Phonebook capability bits. There is no zero member, so no capabilities is
 * (PhoneBookConnectorCaps)0.
 */
using System;

namespace PluginBase
{
  [Flags]
  public enum PhoneBookConnectorCaps
  {
    CanAddEntry = 1 << 0,
    HasSettingsDialog = 1 << 1,
    HasGetList = 1 << 2,
  }
}
