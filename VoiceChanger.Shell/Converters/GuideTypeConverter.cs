/*
 * Turns the "DataKey" navigation text of the guide pages back into its guide kind; the text is the
 * enum name, compared without case.
 */
using System;
using VoiceChanger.GuiResources.Enum;

namespace VoiceChanger.Shell.Converters;

public static class GuideTypeConverter
{
    public static bool TryConvertFromString(string value, out GuideTypeEnum result) => Enum.TryParse(value, true, out result);
}
