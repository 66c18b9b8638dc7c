using System.Threading.Tasks;

namespace RennoTo
{
    /// <summary>
    /// A carrier built into the app. PluginList finds the classes implementing it by reflection.
    /// </summary>
    public interface ILPlugin
    {
        int Id { get; }
        string Name { get; }
        string Icon { get; }
        bool Enabled { get; }
        bool PREMIUMONLY { get; }
        int VERSION { get; }
        bool CanTranslate { get; }
        string Ask { get; }
        string Ask2 { get; }
        string Ask3 { get; }
        string AskFormat { get; }
        string Ask2Format { get; }
        string Ask3Format { get; }
        string Info { get; }
        Xamarin.Forms.Page UPage { get; }
        Task<int> VerificaEncomenda(TrackerViewObject toall, bool isBGAgent = false);
    }
}
