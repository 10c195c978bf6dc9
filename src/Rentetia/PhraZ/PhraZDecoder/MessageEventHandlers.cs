/*
 * Delegate for message callbacks; appendNewLine is true when a caller omits it.
 */
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public delegate void ShowMessageHandler(object sender, MessageArgs e, bool appendNewLine = true);
}
