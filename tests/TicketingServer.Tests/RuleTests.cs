/*
 * Unit checks, without the built program, of the lamp code to colour mapping and of the JSON form
 * that commands travel in.
 */
using Xunit;

/// <summary>The rules that the lamp colours and the terminal protocol rest on.</summary>
public class RuleTests
{
    [Fact]
    public void LampCodeOutsideTheColoursFallsBackToRed()
    {
        // 6 is the last code that maps to a colour; both 7 and -1 fall back to Red.
        Assert.Equal(ColorType.White, MyUtil.Int2ColorType(6));
        Assert.Equal(ColorType.Red, MyUtil.Int2ColorType(7));
        Assert.Equal(ColorType.Red, MyUtil.Int2ColorType(-1));
    }

    [Fact]
    public void CommandsTravelAsJsonWithNumberedTypes()
    {
        string json = HakkenKunCommand.Pack(new HakkenKunCommand { Type = CommandType.TICKET, ID = "t1", Gender = GenderType.Male, MeiboID = "M1" });

        // Pack writes all six fields in this order, enums as numbers and unset strings as empty
        // strings.
        Assert.Equal("{\"Type\":1,\"ID\":\"t1\",\"Name\":\"\",\"Gender\":1,\"MeiboID\":\"M1\",\"Message\":\"\"}", json);
        // Unpack accepts JSON with fields left out.
        Assert.Equal(GenderType.Female, HakkenKunCommand.Unpack("{\"Type\":1,\"ID\":\"t2\",\"Gender\":0}").Gender);
    }
}
