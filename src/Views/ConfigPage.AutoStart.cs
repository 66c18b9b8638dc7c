/*
 * Offers to open the device vendor's auto-start settings screen so that updates can run while the
 * app is closed. CheckAutoStart picks an explicit settings activity from the reported manufacturer
 * and asks the package manager whether it resolves. Only if it resolves does it show a dialog on
 * the given page, and it launches the activity through MainActivity.Instance when the dialog
 * returns true. Any exception is logged and not rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using RennoTo.Droid;
using RennoTo.Helpers;
using Xamarin.Forms;

namespace RennoTo.Views
{
    public partial class ConfigPage
    {
        /// <summary>
        /// msgf only controls the "not needed" message, so with msgf false and no matching screen
        /// the method returns without showing anything.
        /// </summary>
        public static async Task CheckAutoStart(Page page, bool msgf)
        {
            try
            {
                // For a manufacturer matching none of the branches, the intent gets no component,
                // and the query below alone decides what is shown.
                var intent = new Intent();
                string manufacturer = Build.Manufacturer;

                // The comparisons ignore case, so "XIAOMI" or "Xiaomi" both match; Honor and
                // Huawei point to the same package but to different activities.
                if ("xiaomi".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.miui.securitycenter", "com.miui.permcenter.autostart.AutoStartManagementActivity"));
                else if ("oppo".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.coloros.safecenter", "com.coloros.safecenter.permission.startup.StartupAppListActivity"));
                else if ("vivo".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.vivo.permissionmanager", "com.vivo.permissionmanager.activity.BgStartUpManagerActivity"));
                else if ("Letv".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.letv.android.letvsafe", "com.letv.android.letvsafe.AutobootManageActivity"));
                else if ("Honor".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.huawei.systemmanager", "com.huawei.systemmanager.appcontrol.activity.StartupAppControlActivity"));
                else if ("Asus".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.asus.mobilemanager", "com.asus.mobilemanager.powersaver.PowerSaverSettings"));
                else if ("Nokia".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.evenwell.powersaving.g3", "com.evenwell.powersaving.g3.exception.PowerSaverExceptionActivity"));
                else if ("Huawei".Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                    intent.SetComponent(new ComponentName("com.huawei.systemmanager", "com.huawei.systemmanager.startupmgr.ui.StartupNormalAppListActivity"));

                HelperClass.Log("Battery Optimizations manufacturer: " + manufacturer);

                // An empty result means the named vendor activity is not present on this device,
                // so StartActivity is reached only for a component that resolves.
                if (MainActivity.Instance.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Any())
                {
                    bool verify = await AppHelper.ShowDialog(page, "Atualizações automáticas",
                        "Para que as atualizações e notificações ocorram com menor interferência do sistema enquanto o aplicativo estiver fechado, é necessário ativar a Inicialização Automática do App nas configurações do seu " + manufacturer +
                        ". Sem essa configuração ativada, as atualizações podem não ocorrer regularmente, ou mesmo nunca ocorrer até que o aplicativo seja aberto.\n\nGostaria de Verificar a configuração de Inicialização?\n\nAo abrir a tela com as configurações, procure pelo app \"Rastreador\", e certifique-se que a Inicialização Automática (Auto start) esteja ativada.\n\nOBS: Essa verificação pode ser feita posteriormente pela tela Configurações.",
                        "Verificar", "Ignorar");

                    // The activity opens only when the dialog result is true; otherwise the method
                    // ends without launching anything.
                    if (verify)
                        MainActivity.Instance.StartActivity(intent);
                }
                else if (msgf)
                {
                    await AppHelper.ShowDialog(page, "Atualizações automáticas", "Essa configuração não é necessária no seu dispositivo " + manufacturer + ".", "OK", null);
                }
            }
            catch (Exception e)
            {
                // Failures in the query, the dialog or the launch end here and are only logged by
                // message, so the awaiting caller sees a normal completion.
                HelperClass.Log("Check Autostart Exception: " + e.Message);
            }
        }
    }
}
