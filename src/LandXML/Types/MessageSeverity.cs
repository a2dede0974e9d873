/*
 * Severity levels for messages, ordered from none up to error.
 */
namespace Roadrunner.LandXML.Types;

public enum MessageSeverity
{
    None,
    Remark,
    Warning,
    Error
}
