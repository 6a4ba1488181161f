using DnsmasqWebUI.Models.Hosts;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Abstractions;

public interface IEffectiveConfigUiState
{
    bool IsEditMode { get; }

    /// <summary>"{sectionId}:{optionName}" of the field being edited, or null.</summary>
    string? ActiveFieldKey { get; }

    void EnterEditMode();

    /// <summary>Leaves edit mode and closes the active field.</summary>
    void ExitEditMode();

    /// <summary>Opens a field's editor, entering edit mode first when needed.</summary>
    void ActivateField(string fieldKey);

    void DeactivateField();
}
