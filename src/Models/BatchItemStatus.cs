/*
 * Names five states that an item in a batch can be in.
 */
namespace SupervisionAssistant.VideoCompressor.Models;

public enum BatchItemStatus
{
    Waiting,
    Processing,
    Completed,
    Failed,
    Canceled
}
