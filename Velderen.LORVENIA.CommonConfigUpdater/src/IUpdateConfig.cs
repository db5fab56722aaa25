/*
 * Contract for one versioned step that transforms a configuration document and returns it.
 */
using System.Xml.Linq;

namespace Velderen.LORVENIA.CommonConfigUpdater
{
    public interface IUpdateConfig
    {
        XDocument UpdateConfig(XDocument xmlDoc);
    }
}
