/*
 * Members a localizable item exposes: ids, text and tooltip keys, a raw value and an object array;
 * only ParameterGroupName can be set.
 */
namespace UI.Core.Localization
{
    public interface ILocalizable
    {
        string PropertyId { get; }

        string LocalizationKey { get; }

        string TooltipLocalizationKey { get; }

        string UnlocalizedValue { get; }

        object[] Params { get; }

        string ParameterGroupName { get; set; }
    }
}
