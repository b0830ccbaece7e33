/*
 * Enums of the trial prompts: which prompt the information window shows, which counter a
 * transfer uses (Import is the import into the device, Export the export from it, ToDevice a
 * copy between devices) and which button the harass window offers.
 */
namespace TransferUI.ViewModel.ShareViewModel
{
    public enum InformationType
    {
        harass,
        upgrade,
        IsFreeLimited,
    }

    public enum TransferType
    {
        Import,
        Export,
        ToDevice,
    }

    public enum HarassButtonType
    {
        Buynow,
        TryThisFeature,
        Upgrade,
    }
}
