using System.Threading.Tasks;

namespace RennoTo
{
    /// <summary>
    /// A carrier built into the app. PluginList finds the classes implementing it by reflection.
    /// A carrier asks for its tracking code alone unless it says otherwise.
    /// </summary>
    public interface ILPlugin
    {
        int Id { get; }
        string Name { get; }
        string Icon => "";
        bool Enabled => true;
        bool PREMIUMONLY => false;
        int VERSION => 1;
        bool CanTranslate => true;
        string Ask => "Entre com o código de rastreio";
        string Ask2 => "";
        string Ask3 => "";
        string AskFormat => "T";
        string Ask2Format => "";
        string Ask3Format => "";
        string Info { get; }
        Xamarin.Forms.Page UPage => null;
        Task<int> VerificaEncomenda(TrackerViewObject toall, bool isBGAgent = false);
    }
}
