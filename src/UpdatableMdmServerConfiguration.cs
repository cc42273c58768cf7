/*
 * Exposes the latest bound server configuration, replacing the held snapshot whenever the options
 * monitor reports a change.
 */
using Microsoft.Extensions.Options;

namespace Cyriren.Mdm;

class UpdatableMdmServerConfiguration : IMdmServerConfiguration
{
    private MdmServerConfiguration _value;

  public UpdatableMdmServerConfiguration(IOptionsMonitor<MdmServerConfiguration> options)
  {
    _value = options.CurrentValue;

    options.OnChange(x =>
    {
      _value = x;
    });
  }

  public MdmServerConfiguration Value => _value;

}
