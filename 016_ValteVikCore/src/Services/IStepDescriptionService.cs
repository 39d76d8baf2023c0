/*
 * Turns UI element metadata into a step description string, synchronously.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IStepDescriptionService
{
    string GenerateDescription(UiElementMetadata element);
}
