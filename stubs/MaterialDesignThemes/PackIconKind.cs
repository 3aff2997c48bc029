// Stand-in for MaterialDesignThemes' PackIconKind: the icon named by the callers.
namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        InformationVariant
    }
}
