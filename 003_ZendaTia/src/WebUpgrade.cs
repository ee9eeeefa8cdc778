/*
 * Asks the upgrade web service whether a product can be upgraded, identifying it by part number,
 * serial number and three version strings. If an upgrade is offered and the user agrees, it
 * downloads the new application data. Every outcome is reported in message boxes owned by the
 * given form. The method returns the downloaded bytes only when the user answers Yes and the fetch
 * reply is upgradeable; in every other case it returns null.
 */
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace ZendaTia
{
    public class WebUpgrade
    {
        public byte[] UpgradeProduct(string pnumber, int serial_number, string hversion, string blversion, string appversion, ProductForm pMyForm)
        {
            using (ZendaTia.webupgrade.quatetor.com.upgrade_ws ws = new ZendaTia.webupgrade.quatetor.com.upgrade_ws())
            {
                ZendaTia.webupgrade.quatetor.com.UpgradableResult upgrade_result = null;

                // Any exception from the availability check is treated as the server being
                // unreachable, and the upgrade ends with null.
                try
                {
                    upgrade_result = ws.is_upgradeable(pnumber, serial_number, hversion, blversion, appversion);
                }
                catch
                {
                    MessageBox.Show(pMyForm,"Server not reachable through the internet.","Web Upgrade Status");
                    return null;
                }

                if (!upgrade_result.upgradeable)
                {
                    // The service's reason text is shown as it stands when no upgrade is offered.
                    MessageBox.Show(pMyForm, upgrade_result.reason, "Web Upgrade Status");
                }
                else
                {
                    string sMsg = string.Format("Would you like to upgrade your {0} product from version {1} to version {2}?",pnumber,appversion,upgrade_result.available_app_version);
                    DialogResult DialogRet = MessageBox.Show(pMyForm,sMsg,"Web Upgrade Status", MessageBoxButtons.YesNo);
                    
                    if (DialogRet == DialogResult.Yes)
                    {
                        // Sends the same five values again; the reply's upgradeable flag tells
                        // whether its data field carries the new application.
                        ZendaTia.webupgrade.quatetor.com.UpgradableResult web_new_app = ws.fetch_upgrade(pnumber, serial_number, hversion, blversion, appversion);
                        ws.Abort();
                        ws.Dispose();

                        if (!web_new_app.upgradeable)
                        {
                            MessageBox.Show(pMyForm, "Problem with website, try again later.", "Web Upgrade Status");
                        }
                        else
                        {
                            return web_new_app.data;
                        }
                    }
                }
                // Reached when no upgrade is offered, when the user answers No, or when the fetch
                // reply is not upgradeable.
                return null;
            }
        }
       
    }
}
