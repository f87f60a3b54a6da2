/*
 * Bit flags an event connector can combine, e.g. IsDefaultActive|HasSettingsDialog = 3.
 */
using System;

namespace PluginBase
{
  [Flags]
public enum EventConnectorCaps
  {
    None =                         0,
    IsDefaultActive =              1 << 0,
    HasSettingsDialog =            1 << 1,
    InitialzeSettingsWhenCreated = 1 << 2
  }
}
