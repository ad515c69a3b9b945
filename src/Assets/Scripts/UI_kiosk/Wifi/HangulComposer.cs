using System.Text;

/// <summary>
/// 두벌식 한글 조합기 (WifiInputPage 자체 키보드용).
/// 모든 입력 문자가 Input(char)로 들어온다:
/// - 한글 자모(ㄱ~ㅣ): 초성/중성/종성으로 조합 (겹모음 ㅘㅙㅚㅝㅞㅟㅢ, 겹받침 ㄳㄵㄶㄺㄻㄼㄽㄾㄿㅀㅄ,
///   받침 뒤에 모음이 오면 받침(겹받침은 뒤 자음)이 다음 글자의 초성으로 넘어감)
/// - 완성형 한글(가~힣): 현재 글자를 확정하고 그 글자를 다시 조합 상태로 풀어 이어서 조합
/// - 그 외(영문, 숫자, 기호, 공백): 현재 글자를 확정하고 그대로 추가
/// Text = 확정된 문자열 + 조합 중인 글자.
/// </summary>
public class HangulComposer
{
    private const int SyllableBase = 0xAC00;
    private const int SyllableLast = 0xD7A3;
    private const int JungCount = 21;
    private const int JongCount = 28;

    private const string ChoTable = "ㄱㄲㄴㄷㄸㄹㅁㅂㅃㅅㅆㅇㅈㅉㅊㅋㅌㅍㅎ";
    private const string JungTable = "ㅏㅐㅑㅒㅓㅔㅕㅖㅗㅘㅙㅚㅛㅜㅝㅞㅟㅠㅡㅢㅣ";
    private const string JongTable = "\0ㄱㄲㄳㄴㄵㄶㄷㄹㄺㄻㄼㄽㄾㄿㅀㅁㅂㅄㅅㅆㅇㅈㅊㅋㅌㅍㅎ"; // 0 = 받침 없음

    // 겹모음: [앞, 뒤, 결과]
    private static readonly string[] CompoundVowels =
    {
        "ㅗㅏㅘ", "ㅗㅐㅙ", "ㅗㅣㅚ", "ㅜㅓㅝ", "ㅜㅔㅞ", "ㅜㅣㅟ", "ㅡㅣㅢ"
    };

    // 겹받침: [앞, 뒤, 결과]
    private static readonly string[] CompoundFinals =
    {
        "ㄱㅅㄳ", "ㄴㅈㄵ", "ㄴㅎㄶ", "ㄹㄱㄺ", "ㄹㅁㄻ", "ㄹㅂㄼ", "ㄹㅅㄽ", "ㄹㅌㄾ", "ㄹㅍㄿ", "ㄹㅎㅀ", "ㅂㅅㅄ"
    };

    private readonly StringBuilder committed = new StringBuilder();

    // 조합 중인 글자 ('\0' = 없음)
    private char cho;
    private char jung;
    private char jong;

    /// <summary>확정된 문자열 + 조합 중인 글자</summary>
    public string Text
    {
        get { return committed.ToString() + Composing(); }
    }

    public void Clear()
    {
        committed.Clear();
        ResetComposing();
    }

    /// <summary>조합 중인 글자를 확정</summary>
    public void CommitCurrent()
    {
        committed.Append(Composing());
        ResetComposing();
    }

    public void Input(char c)
    {
        if (IsConsonant(c))
        {
            InputConsonant(c);
        }
        else if (IsVowel(c))
        {
            InputVowel(c);
        }
        else if (c >= SyllableBase && c <= SyllableLast)
        {
            // 완성형 글자: 조합 상태로 풀어서 이어서 조합할 수 있게 한다
            CommitCurrent();
            int index = c - SyllableBase;
            cho = ChoTable[index / (JungCount * JongCount)];
            jung = JungTable[(index % (JungCount * JongCount)) / JongCount];
            int jongIndex = index % JongCount;
            jong = jongIndex == 0 ? '\0' : JongTable[jongIndex];
        }
        else
        {
            CommitCurrent();
            committed.Append(c);
        }
    }

    /// <summary>
    /// 한 단계씩 지움: 종성(겹받침은 뒤 자음) → 중성(겹모음은 뒤 모음) → 초성 → 확정된 마지막 글자
    /// </summary>
    public void Backspace()
    {
        if (jong != '\0')
        {
            jong = SplitFirst(CompoundFinals, jong);
        }
        else if (jung != '\0')
        {
            jung = SplitFirst(CompoundVowels, jung);
        }
        else if (cho != '\0')
        {
            cho = '\0';
        }
        else if (committed.Length > 0)
        {
            committed.Remove(committed.Length - 1, 1);
        }
    }

    private void InputConsonant(char c)
    {
        if (cho != '\0' && jung != '\0')
        {
            if (jong == '\0')
            {
                // 받침으로 쓸 수 있는 자음이면 받침 (ㄸ, ㅃ, ㅉ 은 받침 불가)
                if (JongTable.IndexOf(c) > 0)
                {
                    jong = c;
                    return;
                }
            }
            else
            {
                char combined = Combine(CompoundFinals, jong, c);
                if (combined != '\0')
                {
                    jong = combined;
                    return;
                }
            }
        }

        // 새 글자의 초성으로 시작
        CommitCurrent();
        cho = c;
    }

    private void InputVowel(char c)
    {
        if (jong != '\0')
        {
            // 받침이 다음 글자의 초성으로 넘어감 (겹받침이면 뒤 자음만 넘어감)
            char moved;
            char remain = SplitFirst(CompoundFinals, jong);
            if (remain != '\0')
            {
                moved = SplitSecond(CompoundFinals, jong);
                jong = remain;
            }
            else
            {
                moved = jong;
                jong = '\0';
            }

            CommitCurrent();
            cho = moved;
            jung = c;
            return;
        }

        if (jung != '\0')
        {
            char combined = Combine(CompoundVowels, jung, c);
            if (combined != '\0')
            {
                jung = combined;
                return;
            }

            // 모음만 단독으로 새 글자 시작
            CommitCurrent();
            jung = c;
            return;
        }

        // 초성만 있거나 비어 있음
        jung = c;
    }

    private string Composing()
    {
        if (cho != '\0' && jung != '\0')
        {
            int choIndex = ChoTable.IndexOf(cho);
            int jungIndex = JungTable.IndexOf(jung);
            int jongIndex = jong == '\0' ? 0 : JongTable.IndexOf(jong);
            return ((char)(SyllableBase + (choIndex * JungCount + jungIndex) * JongCount + jongIndex)).ToString();
        }
        if (cho != '\0')
        {
            return cho.ToString();
        }
        if (jung != '\0')
        {
            return jung.ToString();
        }
        return string.Empty;
    }

    private void ResetComposing()
    {
        cho = '\0';
        jung = '\0';
        jong = '\0';
    }

    // 한글 호환 자모 자음 ㄱ(0x3131) ~ ㅎ(0x314E) 중 초성으로 쓸 수 있는 것
    private static bool IsConsonant(char c)
    {
        return ChoTable.IndexOf(c) >= 0;
    }

    // 한글 호환 자모 모음 ㅏ(0x314F) ~ ㅣ(0x3163)
    private static bool IsVowel(char c)
    {
        return JungTable.IndexOf(c) >= 0;
    }

    private static char Combine(string[] table, char first, char second)
    {
        foreach (var entry in table)
        {
            if (entry[0] == first && entry[1] == second)
                return entry[2];
        }
        return '\0';
    }

    // 겹자모의 앞 자모 (겹자모가 아니면 '\0')
    private static char SplitFirst(string[] table, char combined)
    {
        foreach (var entry in table)
        {
            if (entry[2] == combined)
                return entry[0];
        }
        return '\0';
    }

    // 겹자모의 뒤 자모 (겹자모가 아니면 '\0')
    private static char SplitSecond(string[] table, char combined)
    {
        foreach (var entry in table)
        {
            if (entry[2] == combined)
                return entry[1];
        }
        return '\0';
    }
}
