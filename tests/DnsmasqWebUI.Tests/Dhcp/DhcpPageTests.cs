/*
 * Renders the DHCP page against a config that names a lease file. The tests check the message
 * shown when the lease file is missing, the listing of leases and the new line picked up by
 * polling, and that the gear button asks the settings modal to open.
 */
using DnsmasqWebUI.Infrastructure.Services.UI.Settings.Abstractions;
using DnsmasqWebUI.Models.Client;
using Microsoft.Extensions.DependencyInjection;
using DhcpPage = DnsmasqWebUI.Components.Pages.Dhcp;

namespace DnsmasqWebUI.Tests.Dhcp;

public class DhcpPageTests : PageTestContext
{
    private string Leases => Path.Combine(Root, "dnsmasq.leases");

    public DhcpPageTests()
    {
        Write("dnsmasq.conf", "port=15393", "dhcp-leasefile=" + Leases, "conf-file=" + ManagedConf);
        Write("webui.conf");
    }

    private IRenderedComponent<DhcpPage> RenderPage()
    {
        var page = Render<DhcpPage>();
        // The page loads in the background, so each test waits until the option list has rendered.
        page.WaitForAssertion(() => Assert.Contains("dhcp-range:", page.Markup), TimeSpan.FromSeconds(10));
        return page;
    }

    [Fact]
    public void Page_shows_the_dhcp_options_and_the_lease_file_message_when_there_is_none()
    {
        var page = RenderPage();

        Assert.Contains("dhcp-leasefile:", page.Markup);
        Assert.Equal($"There is no lease file at {Leases} yet.", page.Find("#dhcp-leases-message").TextContent);
    }

    [Fact]
    public void Leases_of_the_file_are_listed_and_a_new_line_shows_after_the_interval()
    {
        // The interval is a shared static value, so the finally block puts it back for the other
        // tests.
        var previous = ClientSettingsFields.LeasesPollingInterval.Value;
        ClientSettingsFields.LeasesPollingInterval.Value = 1;
        try
        {
            // An expiry of 0 shows as "never", and "*" stands for a missing host name or client
            // id.
            File.WriteAllLines(Leases, ["0 aa:bb:cc:dd:ee:01 192.168.50.10 laptop 01:aa", "1893456000 aa:bb:cc:dd:ee:02 192.168.50.11 * *"]);
            var page = RenderPage();
            Assert.Equal(2, page.FindAll("#dhcp-leases tbody tr").Count);
            Assert.Contains("never", page.FindAll("#dhcp-leases tbody tr")[0].TextContent);

            File.AppendAllLines(Leases, ["0 aa:bb:cc:dd:ee:03 192.168.50.12 phone *"]);

            // With the interval set to 1, the appended line must appear within 5 s without a new
            // render from the test.
            page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("#dhcp-leases tbody tr").Count), TimeSpan.FromSeconds(5));
        }
        finally
        {
            ClientSettingsFields.LeasesPollingInterval.Value = previous;
        }
    }

    [Fact]
    public void Gear_opens_the_leases_polling_settings()
    {
        var page = RenderPage();
        SettingsModalContext? opened = null;
        // Subscribes before the click so the request is captured.
        Services.GetRequiredService<ISettingsModalService>().OpenRequested += (context, _) => opened = context;

        Act(page, () => page.Find("button[aria-label='Leases polling settings']").Click());

        Assert.Equal(SettingsModalContext.LeasesPolling, opened);
    }
}
