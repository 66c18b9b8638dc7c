/*
 * Builds and posts an Android notification for a message identified by a code string; tapping it
 * opens MainActivity with the message details. AddNotification checks its inputs, derives a
 * notification id from the code, creates two notification channels on Android 8.0 and later if
 * they are missing, then builds the notification and posts it only while the
 * "cbAtivarNotificacoes" setting is on, which defaults to true. Exceptions are logged through
 * HelperClass.Log rather than thrown. createID supplies a fallback id that the code hash normally
 * replaces.
 */
using System;
using Android.App;
using Android.Content;
using RennoTo;
using RennoTo.Helpers;
using Android.OS;
using Android.Media;
using Android.Graphics;

namespace RennoTo.Droid
{
    public class NotificationActivity
    {
        /// <summary>
        /// Channel ids are looked up and created under these constants, but notifications are only
        /// ever posted to the high channel.
        /// </summary>
        public const string ChannelHighID = "RennoToHigh01";
        public const string ChannelLowID = "RennoToLow01";

        /// <summary>
        /// Sums the hour, minute, second and millisecond and multiplies by 1000: at 14:30:15.250
        /// the result is (14+30+15+250)*1000 = 309000. The largest sum is 23+59+59+999 = 1140, so
        /// the result stays within 0..1140000. Different times with the same sum give the same id.
        /// </summary>
        public int createID()
        {
            int iduniq = 52345345;
            try
            {
                iduniq = (DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond) * 1000;
            }
            catch (System.Exception)
            {
                // Next(190000) returns 0..189999, so this fallback lies in 1000..190999.
                iduniq = new Random().Next(190000) + 1000;
            }
            return iduniq;
        }

        public void ShowToast(string txt, Context ctx)
        {
        }

        // send message over notification
        public void AddNotification(int count, string title, string txt, string codigo, Context ctx)
        {
            try
            {
                // An empty title, text or code, or a null context, is logged and nothing is
                // posted.
                if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(txt) || string.IsNullOrEmpty(codigo) || ctx == null)
                {
                    HelperClass.Log("Notification NULL: " + title + " - " + txt + " - " + codigo);
                    return;
                }

                // This value survives only if the hash step below throws, for example when
                // Math.Abs overflows on a hash of int.MinValue.
                int id = createID();

                // Notification id = hash of codigo
                try { id = Math.Abs(codigo.GetHashCode()); } catch { }

                NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService(Context.NotificationService);
                var alarmUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

                // Create channels if they don't exist
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // A channel's sound, lights and vibration cannot be changed by the app once it
                    // exists, so each channel is created only when the lookup returns null.
                    var existingHigh = notificationManager.GetNotificationChannel(ChannelHighID);
                    if (existingHigh == null)
                    {
                        var chanHigh = new NotificationChannel(ChannelHighID, "Atualizações Críticas", NotificationImportance.High);
                        chanHigh.SetSound(alarmUri, new AudioAttributes.Builder()
                            .SetContentType(AudioContentType.Sonification)
                            .SetUsage(AudioUsageKind.Notification).Build());
                        chanHigh.EnableLights(true);
                        chanHigh.LightColor = Color.Blue;
                        chanHigh.SetShowBadge(true);
                        chanHigh.EnableVibration(true);
                        // Android reads this pattern as alternating off and on durations in
                        // milliseconds, starting with the initial delay.
                        chanHigh.SetVibrationPattern(new long[] { 100, 200, 300, 400, 500 });
                        chanHigh.LockscreenVisibility = NotificationVisibility.Public;
                        notificationManager.CreateNotificationChannel(chanHigh);
                    }

                    var existingLow = notificationManager.GetNotificationChannel(ChannelLowID);
                    if (existingLow == null)
                    {
                        // Same settings as the high channel, but with default importance and no
                        // vibration.
                        var chanLow = new NotificationChannel(ChannelLowID, "Atualizações Básicas", NotificationImportance.Default);
                        chanLow.SetSound(alarmUri, new AudioAttributes.Builder()
                            .SetContentType(AudioContentType.Sonification)
                            .SetUsage(AudioUsageKind.Notification).Build());
                        chanLow.EnableLights(true);
                        chanLow.LightColor = Color.Blue;
                        chanLow.SetShowBadge(true);
                        chanLow.EnableVibration(false);
                        chanLow.LockscreenVisibility = NotificationVisibility.Public;
                        notificationManager.CreateNotificationChannel(chanLow);
                    }
                }

                Notification.Builder builder;
                Intent resultIntent;
                PendingIntent resultPendingIntent;

                // A count of -100 returns after the channels are ensured, so a caller can set up
                // channels without posting anything; count is not used elsewhere.
                if (count == -100) return;

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // The high-priority channel is used whatever the input.
                    string ch_id = ChannelHighID;
                    builder = new Notification.Builder(ctx, ch_id);

                    resultIntent = new Intent(ctx, typeof(MainActivity));
                    try
                    {
                        // MainActivity receives the id, code, text and title through these extras.
                        resultIntent.PutExtra("MSGID", id);
                        resultIntent.PutExtra("ID", codigo);
                        resultIntent.PutExtra("MSG", txt);
                        resultIntent.PutExtra("TITLE", title);
                        // Using the code as the action makes the intents of different codes
                        // distinct, so their pending intents do not replace one another.
                        resultIntent.SetAction(codigo);
                    }
                    catch (Exception annn)
                    {
                        HelperClass.Log("Rastreador.BGService Notification #1: " + annn.Message + " - " + annn.StackTrace);
                    }
                    // The id doubles as the request code; Immutable keeps the extras fixed, and
                    // OneShot lets the intent fire only once.
                    resultPendingIntent = PendingIntent.GetActivity(ctx, id, resultIntent, PendingIntentFlags.Immutable | PendingIntentFlags.OneShot);
                    builder.SetChannelId(ch_id)
                           .SetContentTitle(title)
                           .SetSmallIcon(Resource.Drawable.logo_notification)
                           .SetContentText(txt)
                           .SetAutoCancel(true)
                           .SetContentIntent(resultPendingIntent)
                           .SetTicker("Rastreador")
                           .SetDefaults(NotificationDefaults.All);
                }
                else
                {
                    string ch_id = ChannelHighID;
                    // Builders before Android 8.0 take no channel, so the channel id string is
                    // passed as the category below instead.
                    builder = new Notification.Builder(ctx);

                    resultIntent = new Intent(ctx, typeof(MainActivity));
                    try
                    {
                        resultIntent.PutExtra("MSGID", id);
                        resultIntent.PutExtra("ID", codigo);
                        resultIntent.PutExtra("MSG", txt);
                        resultIntent.PutExtra("TITLE", title);
                        resultIntent.SetAction(codigo);
                    }
                    catch (Exception annn)
                    {
                        HelperClass.Log("Rastreador.BGService Notification #1: " + annn.Message + " - " + annn.StackTrace);
                    }
                    resultPendingIntent = PendingIntent.GetActivity(ctx, id, resultIntent, PendingIntentFlags.Immutable | PendingIntentFlags.OneShot);
                    builder.SetContentTitle(title)
                           .SetSmallIcon(Resource.Drawable.logo_notification)
                           .SetContentText(txt)
                           .SetAutoCancel(true)
                           .SetContentIntent(resultPendingIntent)
                           .SetTicker("Rastreador de Encomendas")
                           .SetCategory(ch_id)
                           .SetDefaults(NotificationDefaults.All);
                }

                // SetVisibility exists only from Lollipop onward.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    builder.SetVisibility(NotificationVisibility.Public);
                }

                if (AppSettings.get("cbAtivarNotificacoes", true))
                {
                    // The code is the tag and the id comes from its hash, so posting again for the
                    // same code replaces the earlier notification.
                    notificationManager.Notify(codigo, id, builder.Build());
                }
                else
                {
                    HelperClass.Log("Notification Disabled: " + codigo);
                }
            }
            catch (System.Exception aqui)
            {
                // Errors in channel creation or posting end here and are only logged.
                HelperClass.Log("Notification #2: " + aqui.Message + " - " + aqui.StackTrace);
            }

        }



    }
}
