/// <summary>
/// Exposes three yes/no queries an implementing block answers about its state.
/// </summary>
public interface IBlock {
    bool isPlayer();
    bool isConnected();
    bool isChecked();
}
