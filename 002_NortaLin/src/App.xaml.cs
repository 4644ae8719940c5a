/*
 * Starts the updater from the command line and supplies the localized text its window shows.
 * Startup builds the main window first and then reads the arguments. The arguments give a URL to
 * download, a flag to show the window and a flag to run the installer with its own interface. Once
 * all arguments are read, the URL and the installer flag go to the window in one call. The window
 * sets Lang's language from the current culture. Every status or button string it shows then goes
 * through Lang.GetTranslation, which falls back to the English key when a culture or key is
 * missing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace NortaLin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Parses the process arguments and starts the update. An argument that matches none of the
        /// three recognized forms is ignored. Matching is exact and case-sensitive, so "--showui",
        /// or "--url" without the equals sign, does nothing.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Lets the base Application raise its Startup event before the updater's own work
            // begins.
            base.OnStartup(e);

            // Created before the arguments are read because the window's constructor replaces the
            // trace listeners with the updater log file. The Trace lines in the loop below
            // therefore land in that log, and --showUI needs an existing window to show.
            var updaterWindow = new MainWindow();

            // Stays empty when no --url argument is given. InitializeWithUrl then logs and shuts
            // the application down instead of downloading.
            string downloadUrl = string.Empty;
            // Collected across the whole loop and applied only after it, so --showInstaller has
            // the same effect whether it comes before or after --url.
            bool showInstaller = false;

            // Later arguments overwrite earlier ones: with two --url arguments the last one wins,
            // and repeated flags change nothing further.
            foreach (string arg in e.Args)
            {
                // Only the prefix is checked here; everything after it is taken as the URL.
                if (arg.StartsWith("--url=") )
                {
                    // Strips the prefix and any quote characters at either end, so --url="X"
                    // yields X; quotes inside the value are kept.
                    downloadUrl = arg.Substring("--url=".Length).Trim('\"');
                    // Written through Trace, which at this point already goes to the updater log
                    // that the window constructor opened.
                    System.Diagnostics.Trace.WriteLine("parse url = " + downloadUrl);
                }
                else if (arg.Equals("--showUI"))
                {
                    // Shows the window at once, before the download starts. Without this flag the
                    // window is created but never shown, so the update runs with no visible
                    // progress and the window's Loaded handler never runs.
                    updaterWindow.Show();
                    System.Diagnostics.Trace.WriteLine("showUI" );
                }
                else if ( arg.Equals("--showInstaller"))
                {
                    // Only recorded here. It takes effect when RunMsiExec builds the msiexec
                    // arguments, where it drops the quiet and no-restart switches so the
                    // installer's own dialogs appear.
                    showInstaller = true;
                    System.Diagnostics.Trace.WriteLine("showInstaller");
                }
            }
            // Runs once, after all arguments are read. With a non-empty URL it deletes any earlier
            // download and starts a new one in the background; with an empty URL it shuts the
            // application down.
            updaterWindow.InitializeWithUrl(downloadUrl, showInstaller);
        }

    }

    /// <summary>
    /// Static lookup of user-facing strings, keyed first by culture name and then by the English
    /// text. It holds no instance state, only the shared language field and the table, which is
    /// built once when the class is first used.
    /// </summary>
    internal class Lang
    {
        /// <summary>
        /// Set by the main window's constructor from CultureInfo.CurrentCulture.Name before any
        /// text is looked up, and read by GetTranslation on every call. A value such as "en-US" is
        /// not a key of the table, so lookups then fall back to the English key itself.
        /// </summary>
        public static string currentLanguage = "en";

        // Multilingual dictionary
        private static Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>
        {
            { "en", new Dictionary<string, string>() {
                { "Download progressing...", "Download progressing..." },
                { "Download completed, application will update", "Download completed, application will update" },
                { "Unable to download update", "Unable to download update" },
                { "Close", "Close" },
                { "Installing", "Installing" },
                { "Update failed", "Update failed" },
                { "Update successful", "Update Successful" }
            }},
            { "zh-TW", new Dictionary<string, string>() {
                { "Download progressing...", "正在下載更新..." },
                { "Download completed, application will update", "下載完成，應用程式將進行更新" },
                { "Unable to download update", "無法下載更新" },
                { "Close", "關閉" },
                { "Installing", "安裝中" },
                { "Update failed", "更新失敗" },
                { "Update successful", "更新成功" }
            }},
            { "zh-CN", new Dictionary<string, string>() {
                { "Download progressing...", "下载进度..." },
                { "Download completed, application will update", "下载已完成，之后应用程序将自动更新" },
                { "Unable to download update", "无法下载更新" },
                { "Close", "关闭" },
                { "Installing", "安装中" },
                { "Update failed", "更新失败" },
                { "Update successful", "更新成功" }
            }},
            { "nl-NL", new Dictionary<string, string>() {
                { "Download progressing...", "Download bezig..." },
                { "Download completed, application will update", "De download is voltooid. De app wordt daarna automatisch bijgewerkt." },
                { "Unable to download update", "Kan update niet downloaden" },
                { "Close", "Sluiten" },
                { "Installing", "Installeren" },
                { "Update failed", "Bijwerken mislukt" },
                { "Update successful", "Bijwerken geslaagd" }
            }},
            { "fr-FR", new Dictionary<string, string>() {
                { "Download progressing...", "Téléchargement en cours..." },
                { "Download completed, application will update", "Le téléchargement est complet. L'application se mettra automatiquement à jour par la suite." },
                { "Unable to download update", "Impossible de télécharger la mise à jour" },
                { "Close", "Fermer" },
                { "Installing", "Installation en cours" },
                { "Update failed", "Échec de la mise à jour" },
                { "Update successful", "Mise à jour réussie" }
            }},
            { "de-DE", new Dictionary<string, string>() {
                { "Download progressing...", "Download läuft..." },
                { "Download completed, application will update", "Der Download ist abgeschlossen. Die App wird sich anschließend automatisch aktualisieren." },
                { "Unable to download update", "Update konnte nicht heruntergeladen werden" },
                { "Close", "Schließen" },
                { "Installing", "Installation" },
                { "Update failed", "Aktualisierung fehlgeschlagen" },
                { "Update successful", "Aktualisierung erfolgreich" }
            }},
            { "it-IT", new Dictionary<string, string>() {
                { "Download progressing...", "Download in corso..." },
                { "Download completed, application will update", "Il download è completato. L'app si aggiornerà automaticamente dopo." },
                { "Unable to download update", "Impossibile scaricare l'aggiornamento" },
                { "Close", "Chiudi" },
                { "Installing", "Installazione in corso" },
                { "Update failed", "Aggiornamento non riuscito" },
                { "Update successful", "Aggiornamento riuscito" }
            }},
            { "ja-JP", new Dictionary<string, string>() {
                { "Download progressing...", "ダウンロード進行中..." },
                { "Download completed, application will update", "ダウンロードが完了しました。アプリはその後、自動的に更新されます。" },
                { "Unable to download update", "更新のダウンロードに失敗しました" },
                { "Close", "閉じる" },
                { "Installing", "インストール中" },
                { "Update failed", "更新に失敗しました" },
                { "Update successful", "更新成功" }
            }},
            { "pt-PT", new Dictionary<string, string>() {
                { "Download progressing...", "Progresso do download..." },
                { "Download completed, application will update", "O download está completo. O aplicativo será atualizado automaticamente em seguida." },
                { "Unable to download update", "Não foi possível baixar a atualização" },
                { "Close", "Fechar" },
                { "Installing", "Instalando" },
                { "Update failed", "Falha na atualização" },
                { "Update successful", "Atualização concluída" }
            }},
            { "es-ES", new Dictionary<string, string>() {
                { "Download progressing...", "Descargando..." },
                { "Download completed, application will update", "La descarga está completa. La aplicación se actualizará automáticamente después." },
                { "Unable to download update", "No se pudo descargar la actualización" },
                { "Close", "Cerrar" },
                { "Installing", "Instalando" },
                { "Update failed", "Error en la actualización" },
                { "Update successful", "Actualización exitosa" }
            }},
            { "sv-SE", new Dictionary<string, string>() {
                { "Download progressing...", "Nedladdning pågår..." },
                { "Download completed, application will update", "Nedladdningen är klar. Appen kommer att uppdateras automatiskt därefter." },
                { "Unable to download update", "Kunde inte ladda ner uppdatering" },
                { "Close", "Stäng" },
                { "Installing", "Installerar" },
                { "Update failed", "Uppdateringen misslyckades" },
                { "Update successful", "Uppdatering klar" }
            }},
            { "cs-CZ", new Dictionary<string, string>() {
                { "Download progressing...", "Stahování probíhá..." },
                { "Download completed, application will update", "Stahování je dokončeno. Aplikace se následně automaticky aktualizuje." },
                { "Unable to download update", "Nelze stáhnout aktualizaci" },
                { "Close", "Zavřít" },
                { "Installing", "Instalace" },
                { "Update failed", "Aktualizace se nezdařila" },
                { "Update successful", "Aktualizace úspěšná" }
            }},
            { "da-DK", new Dictionary<string, string>() {
                { "Download progressing...", "Downloaden er i gang..." },
                { "Download completed, application will update", "Download er fuldført. Appen opdateres automatisk derefter." },
                { "Unable to download update", "Kan ikke downloade opdatering" },
                { "Close", "Luk" },
                { "Installing", "Installerer" },
                { "Update failed", "Opdatering mislykkedes" },
                { "Update successful", "Opdatering gennemført" }
            }},
            { "fi-FI", new Dictionary<string, string>() {
                { "Download progressing...", "Lataus käynnissä..." },
                { "Download completed, application will update", "Lataus on valmis. Sovellus päivittyy automaattisesti sen jälkeen." },
                { "Unable to download update", "Päivityksen lataaminen epäonnistui" },
                { "Close", "Sulje" },
                { "Installing", "Asennetaan" },
                { "Update failed", "Päivitys epäonnistui" },
                { "Update successful", "Päivitys onnistui" }
            }},
            { "el-GR", new Dictionary<string, string>() {
                { "Download progressing...", "Η λήψη προχωρά..." },
                { "Download completed, application will update", "Η λήψη έχει ολοκληρωθεί. Η εφαρμογή θα ενημερωθεί αυτόματα στη συνέχεια." },
                { "Unable to download update", "Αδυναμία λήψης ενημέρωσης" },
                { "Close", "Κλείσιμο" },
                { "Installing", "Εγκατάσταση" },
                { "Update failed", "Η ενημέρωση απέτυχε" },
                { "Update successful", "Ενημέρωση επιτυχής" }
            }},
            { "hu-HU", new Dictionary<string, string>() {
                { "Download progressing...", "Letöltés folyamatban..." },
                { "Download completed, application will update", "A letöltés befejeződött. Az alkalmazás ezután automatikusan frissül." },
                { "Unable to download update", "Nem sikerült letölteni a frissítést" },
                { "Close", "Bezárás" },
                { "Installing", "Telepítés alatt" },
                { "Update failed", "Frissítés sikertelen" },
                { "Update successful", "Frissítés sikeres" }
            }},
            { "nn-NO", new Dictionary<string, string>() {
                { "Download progressing...", "Nedlastingen pågår..." },
                { "Download completed, application will update", "Nedlastingen er fullført. Appen vil automatisk oppdateres etterpå." },
                { "Unable to download update", "Kan ikke laste ned oppdatering" },
                { "Close", "Lukk" },
                { "Installing", "Installerer" },
                { "Update failed", "Oppdatering mislyktes" },
                { "Update successful", "Oppdatering vellykket" }
            }},
            { "pl-PL", new Dictionary<string, string>() {
                { "Download progressing...", "Postęp pobierania..." },
                { "Download completed, application will update", "Pobieranie zakończone. Aplikacja zaktualizuje się automatycznie później." },
                { "Unable to download update", "Nie można pobrać aktualizacji" },
                { "Close", "Zamknij" },
                { "Installing", "Instalowanie" },
                { "Update failed", "Aktualizacja nie powiodła się" },
                { "Update successful", "Aktualizacja zakończona" }
            }},
            { "ru-RU", new Dictionary<string, string>() {
                { "Download progressing...", "Загрузка в процессе..." },
                { "Download completed, application will update", "Загрузка завершена. Приложение автоматически обновится после этого." },
                { "Unable to download update", "Не удалось загрузить обновление" },
                { "Close", "Закрыть" },
                { "Installing", "Установка" },
                { "Update failed", "Ошибка обновления" },
                { "Update successful", "Обновление успешно" }
            }},
            { "tr-TR", new Dictionary<string, string>() {
                { "Download progressing...", "İndirme ilerliyor..." },
                { "Download completed, application will update", "İndirme tamamlandı. Uygulama daha sonra otomatik olarak güncellenecektir." },
                { "Unable to download update", "Güncellemeyi indiremiyor" },
                { "Close", "Kapat" },
                { "Installing", "Kuruluyor" },
                { "Update failed", "Güncelleme başarısız" },
                { "Update successful", "Güncelleme başarılı" }
            }},
            { "ko-KR", new Dictionary<string, string>() {
                { "Download progressing...", "다운로드 진행 중..." },
                { "Download completed, application will update", "다운로드가 완료되었습니다. 앱은 이후 자동으로 업데이트됩니다." },
                { "Unable to download update", "업데이트를 다운로드할 수 없습니다" },
                { "Close", "닫기" },
                { "Installing", "설치 중" },
                { "Update failed", "업데이트 실패" },
                { "Update successful", "업데이트 완료" }
            }},
            { "ar-AE", new Dictionary<string, string>() {
                { "Download progressing...", "Download progressing..." },
                { "Download completed, application will update", "Download completed, application will update" },
                { "Unable to download update", "Unable to download update" },
                { "Close", "Close" },
                { "Installing", "جاري التثبيت" },
                { "Update failed", "فشل التحديث" },
                { "Update successful", "التحديث ناجح" }
            }},
            { "th-TH", new Dictionary<string, string>() {
                { "Download progressing...", "Download progressing..." },
                { "Download completed, application will update", "Download completed, application will update" },
                { "Unable to download update", "Unable to download update" },
                { "Close", "Close" },
                { "Installing", "กำลังติดตั้ง" },
                { "Update failed", "อัปเดตไม่สำเร็จ" },
                { "Update successful", "อัปเดตสำเร็จ" }
            }},
            { "pt-BR", new Dictionary<string, string>() {
                { "Download progressing...", "Progresso do download..." },
                { "Download completed, application will update", "O download está completo. O aplicativo será atualizado automaticamente em seguida." },
                { "Unable to download update", "Não foi possível baixar a atualização" },
                { "Close", "Fechar" },
                { "Installing", "Instalando" },
                { "Update failed", "Falha na atualização" },
                { "Update successful", "Atualização concluída" }
            }},
            { "ro-RO", new Dictionary<string, string>() {
                { "Download progressing...", "Descărcarea este în curs de desfășurare..." },
                { "Download completed, application will update", "Descărcarea este completă. Aplicația se va actualiza automat ulterior." },
                { "Unable to download update", "Nu se poate descărca actualizarea" },
                { "Close", "Închide" },
                { "Installing", "Instalare" },
                { "Update failed", "Actualizare eșuată" },
                { "Update successful", "Actualizare reușită" }
            }},
            { "hr-HR", new Dictionary<string, string>() {
                { "Download progressing...", "Preuzimanje u tijeku..." },
                { "Download completed, application will update", "Preuzimanje je završeno. Aplikacija će se automatski ažurirati nakon toga." },
                { "Unable to download update", "Ne može se preuzeti ažuriranje" },
                { "Close", "Zatvori" },
                { "Installing", "Instalira se" },
                { "Update failed", "Ažuriranje nije uspjelo" },
                { "Update successful", "Ažuriranje uspješno" }
            }}
        };

        /// <summary>
        /// Returns the translation of key for currentLanguage, or the key unchanged when either
        /// lookup fails. With "fr-FR", GetTranslation("Close") returns "Fermer". With "en-US",
        /// which is not in the table, it returns "Close". An unknown key such as "Retry" comes back
        /// as "Retry" in every language. Because of the fallback, "Update successful" shows as
        /// "Update Successful" only for exactly "en" and keeps its lower-case s for "en-US". Keys
        /// use the default case-sensitive comparer.
        /// </summary>
        public static string GetTranslation(string key)
        {
            // The && short-circuits, so the inner lookup runs only when the language exists. A
            // null currentLanguage or key makes TryGetValue throw ArgumentNullException instead of
            // falling back.
            return translations.TryGetValue(currentLanguage, out Dictionary<string, string> languageTranslations)
                && languageTranslations.TryGetValue(key, out string translation) ? translation : key;
        }

    }
}
