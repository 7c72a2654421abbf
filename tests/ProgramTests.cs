/*
 * Runs each program as its own dotnet child process and checks it against a chat server started
 * inside the test. A test drives a program by writing lines to its standard input: either a
 * control name or a "control=value" assignment. It then polls the captured standard output or
 * error until the expected text appears, and fails after about twenty seconds. Standard output
 * prints each screen after a "----" line, so the screen checks look only at the text after the
 * last marker. The assembly attribute runs the tests one at a time, so their servers and processes
 * never overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each program as the stand-in plug-in starts it, in its own process, against the stand-in server.</summary>
public class ProgramTests
{
    /// <summary>
    /// Owns one running program and everything it has printed; disposing it ends the program and
    /// any processes it started.
    /// </summary>
    private sealed class Screen : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Both builders are filled on the process's reader threads, so every read and append locks
        /// the builder it touches.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder(), errors = new StringBuilder();

        public Screen(string program)
        {
            process = Process.Start(new ProcessStartInfo("dotnet", new[] { "Silverlight.dll", program })
                { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { lock (errors) errors.AppendLine(e.Data); };
            // The handlers are attached before reading begins, so no early line is missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Each string becomes one input line; nothing here waits for the program to react, so
        /// callers follow with Shows or Reports.
        /// </summary>
        public void Type(params string[] lines) => Array.ForEach(lines, process.StandardInput.WriteLine);

        /// <summary>The newest screen (or stderr), once it holds every text given.</summary>
        public string Shows(params string[] texts) => Wait(output, texts, "----");
        /// <summary>
        /// Has no marker, so it searches everything ever written to standard error, not just the
        /// latest output.
        /// </summary>
        public string Reports(params string[] texts) => Wait(errors, texts, null);

        /// <summary>
        /// Polls every 50 ms. With marker "----", the text "a----b----c" becomes "----c", while
        /// text without any marker is kept whole because -1 is raised to 0. With no texts, All is
        /// true at once, so the current screen returns immediately. The fail check runs only once
        /// waited passes 20000, on the poll at 20050 ms.
        /// </summary>
        private static string Wait(StringBuilder read, string[] texts, string from)
        {
            for (var waited = 0; ; waited += 50, Thread.Sleep(50))
            {
                string now;
                lock (read) now = read.ToString();
                if (from != null) now = now.Substring(Math.Max(0, now.LastIndexOf(from)));
                if (texts.All(now.Contains)) return now;
                // Assert.Fail throws, which is the only way out of the loop besides a match.
                if (waited > 20000) Assert.Fail("Never shown: " + string.Join(" | ", texts) + "\n" + now);
            }
        }

        public void Dispose()
        {
            // Waiting for exit after killing the process tree ensures the program is gone before
            // the next test starts another.
            process.Kill(true);
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Room lines come from rooms.txt in the test output folder; callers dispose the server with
    /// using.
    /// </summary>
    private static Server.ChatServer Server() =>
        new Server.ChatServer(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "rooms.txt")), 4502, 9339);

    /// <summary>
    /// Waits for the login screen before typing the name, and returns only once the chat panel
    /// shows the name and the join to The Hall.
    /// </summary>
    private static Screen LogIn(string name)
    {
        var chat = new Screen("SmartFoxChat");
        chat.Type("BT_Connect");
        chat.Shows("BT_Login");
        chat.Type("TB_UserName=" + name, "BT_Login");
        chat.Shows("Logged as: " + name, "{ Joined: The Hall }");
        return chat;
    }

    [Fact]
    public void EachProgramStartsOnItsFirstScreen()
    {
        using var demo = new Screen("SFSSilverlightDemo");
        using var chat = new Screen("SmartFoxChat");
        // The whole newest screen is compared, from its marker to the end.
        Assert.Equal("----\nConnectButton [Connect]\nLogWindow = \n", demo.Shows("LogWindow"));
        Assert.Equal("----\nServer address:\nTB_IpAddress = 127.0.0.1\nPort:\nTB_Port = 9339\nTB_ConnectionErr: \nBT_Connect [Connect]\n", chat.Shows("BT_Connect"));
    }

    [Fact]
    public void AnUnhandledErrorIsReportedToTheBrowserAndTheProgramGoesOn()
    {
        using var chat = new Screen("SmartFoxChat");
        chat.Type("TB_Port=abc", "BT_Connect");
        // Expects both the message and the click handler's name on standard error; the next step
        // proves the program still accepts input.
        chat.Reports("throw new Error(\"Unhandled Error in Silverlight Application The input string 'abc' was not in a correct format.", "OnBTConnect_Click");
        chat.Type("TB_IpAddress=localhost");
        chat.Shows("TB_IpAddress = localhost");
    }

    [Fact]
    public void DemoRunsTheChainAndRunsItAgain()
    {
        using var server = Server();
        var keys = new string[2];
        // Each run uses a fresh process; the two random keys are compared afterwards and must
        // differ.
        for (var run = 0; run < 2; run++)
        {
            using var demo = new Screen("SFSSilverlightDemo");
            demo.Type("ConnectButton");
            var log = demo.Shows("Logged out");
            // Joining with (.|\n)* means every piece must appear in this order, with anything in
            // between.
            Assert.Matches(string.Join("(.|\n)*", "\nConnected \n", "On Login callback got: True :  : Guest_\\d+\n", "\nRoom list updated with rooms:\n - The Hall\n - The Library\n",
                "\nJoined room The Hall\n", "\nUser count changed for room The Hall count: 1\n", "\nRandom key: \\w+\n", "\nRound trip time: \\d+ ", "\nRoom created: New room\n",
                "\nJoined room New room\n", "\nUser Guest_\\d+ in room New room said: I'm alive!!!\n", "\n\\[SFS DEBUG\\] Sent: .*logout", "\nLogged out"), log);
            // Group 1 is the word right after "Random key: ".
            keys[run] = Regex.Match(log, "Random key: (\\w+)").Groups[1].Value;
        }
        Assert.NotEqual(keys[0], keys[1]);
    }

    [Fact]
    public void TwoDemosMeetInNewRoomAndGetTheOthersObject()
    {
        using var server = Server();
        using var first = new Screen("SFSSilverlightDemo");
        using var second = new Screen("SFSSilverlightDemo");
        first.Type("ConnectButton");
        first.Shows("Joined room The Hall");
        second.Type("ConnectButton");
        // Both logs are joined because the match only needs to appear in one of them.
        Assert.Matches("\nUser Guest_\\d+ sent object New object with num 10\\.3", first.Shows("Logged out") + second.Shows("Logged out"));
    }

    [Fact]
    public void DemoStopsWithoutAServerAndLogsAJoinErrorWithoutTheHall()
    {
        using (var demo = new Screen("SFSSilverlightDemo"))
        {
            demo.Type("ConnectButton");
            demo.Shows("Connection error Connection refused");
            // After the pause, Shows() with no texts returns the newest output at once, so
            // EndsWith confirms nothing was logged after the refusal.
            Thread.Sleep(1500);
            Assert.EndsWith("\nConnection error Connection refused\n", demo.Shows());
        }
        // This server knows only The Library, so joining The Hall must fail.
        using var server = new Server.ChatServer(new[] { "The Library,10" }, 4502);
        using var again = new Screen("SFSSilverlightDemo");
        again.Type("ConnectButton");
        again.Shows("\nJoined room error Room The Hall does not exist\n");
    }

    [Fact]
    public void ChatConnectShowsTheReasonOrTheLoginPanelAlone()
    {
        using var chat = new Screen("SmartFoxChat");
        chat.Type("BT_Connect");
        Assert.EndsWith("TB_ConnectionErr: Connection refused\nBT_Connect [Connect]\n", chat.Shows("Connection refused"));
        // Connects once with an empty port while no server runs, then restores 9339; the outcome
        // of that attempt is not checked.
        chat.Type("TB_Port=", "BT_Connect", "TB_Port=9339");
        using var server = Server();
        chat.Type("BT_Connect");
        Assert.Equal("----\nUser name:\nTB_UserName = \nTB_LoginError: \nBT_Login [Login]\n", chat.Shows("BT_Login"));
    }

    [Fact]
    public void ChatLogInShowsTheChatPanelAloneOrWhyTheNameIsRefused()
    {
        using var server = Server();
        using var alice = LogIn("alice");
        // Shows starts at the marker, so ^ pins the nickname line to the top of the panel; each
        // room reads as name (users/capacity).
        Assert.Matches("^----\nTB_Nickname: Logged as: alice\n(.|\n)*\nLB_RoomList:\n    1. The Hall \\(1/50\\)\n    2. The Library \\(0/10\\)\n    3. The Cupboard \\(0/1\\)\nLB_UserList:\n    1. alice\n",
            alice.Shows("The Hall (1/50)"));
        using var other = new Screen("SmartFoxChat");
        other.Type("BT_Connect");
        other.Shows("BT_Login");
        other.Type("TB_UserName=alice", "BT_Login");
        Assert.EndsWith("TB_LoginError: The name alice is already taken\nBT_Login [Login]\n", other.Shows("already taken"));
    }

    [Fact]
    public void ChatMessagesReachEveryoneInTheRoomAndAnEmptyBoxSendsNothing()
    {
        using var server = Server();
        using var alice = LogIn("alice");
        using var bob = LogIn("bob");
        // The second click comes after the box was cleared by the first send; the consecutive
        // lines checked below prove it sent nothing.
        alice.Type("TB_ChatMessage=hello", "BT_SendMessage", "BT_SendMessage", "TB_ChatMessage=again", "BT_SendMessage");
        Assert.Contains("{ Joined: The Hall }\nalice: hello\nalice: again\n\n", bob.Shows("alice: again"));
        Assert.Contains("alice: hello\nalice: again\n\n", alice.Shows("alice: again", "TB_ChatMessage = \n"));
    }

    [Fact]
    public void ChatJoinResetsTheHistoryAndAFullOrTheSameRoomFails()
    {
        using var server = Server();
        using var alice = LogIn("alice");
        using var bob = LogIn("bob");
        // The number picks a room by its 1-based place in the listed rooms.
        alice.Type("LB_RoomList=2");
        Assert.Contains("TB_ChatHistory = { Joined: The Library }\n\n", alice.Shows("{ Joined: The Library }"));
        // Waits until the other client's room list reflects the move before acting on it.
        bob.Shows("1. The Hall (1/50)", "2. The Library (1/10)");
        bob.Type("LB_RoomList=2");
        Assert.Contains("LB_UserList:\n    1. alice\n    2. bob\n", bob.Shows("{ Joined: The Library }"));
        bob.Type("LB_RoomList=2");
        bob.Shows("{ Last Join attempt failed: You are already in room The Library }");
        alice.Type("LB_RoomList=3");
        // The Cupboard holds one user, so after this it is full.
        bob.Shows("3. The Cupboard (1/1)");
        bob.Type("LB_RoomList=3");
        bob.Shows("{ Last Join attempt failed: Room The Cupboard is full }");
    }

    [Fact]
    public void ChatLogoutOrAStoppedServerLosesTheConnectionAndGoBackStartsOver()
    {
        const string Lost = "----\nConnection lost\nBT_GoBack [Go back]\n";
        using var server = Server();
        using var alice = LogIn("alice");
        alice.Type("BT_LogOut");
        Assert.Equal(Lost, alice.Shows("Connection lost"));
        alice.Type("BT_GoBack");
        alice.Shows("BT_Connect [Connect]\n");
        alice.Type("BT_Connect");
        alice.Shows("BT_Login [Login]\n");
        alice.Type("BT_Login");
        alice.Shows("Logged as: alice", "{ Joined: The Hall }");
        // Stopping the server mid-test must drop the session to the same lost-connection screen as
        // logging out.
        server.Dispose();
        Assert.Equal(Lost, alice.Shows("Connection lost"));
    }
}
