/*
 * Stores one value from an input field in test.txt under PathManager's output folder, shows the
 * previous and current value, and sends the value over serial as an L command. The file holds a
 * single lastValue= line, and LoadData strips that prefix off whenever the object is enabled.
 */
using UnityEngine;
using System.IO;
using TMPro;

public class TestL : MonoBehaviour
{
    [SerializeField] TMP_InputField inputField;
    [SerializeField] TextMeshProUGUI OldValue;
    [SerializeField] TextMeshProUGUI nowValue;
    string path;       // 파일 경로
    string currentValue = ""; // 현재 입력값

    void Awake()
    {
        // Awake sets path before OnEnable calls LoadData, so PathManager.Instance must already
        // exist at that point.
        path = Path.Combine(PathManager.Instance.folderOutput, "test.txt");
    }

    void OnEnable()
    {
        LoadData();
    }

    public void SaveData()
    {
        

        // 입력값 읽기
        string newValue = inputField.text;

        // 기존 값 표시
        OldValue.text = "이전 값 : " + currentValue;

        // 파일에 저장 (덮어쓰기)
        File.WriteAllText(path, "lastValue=" + newValue);

        // 현재값 갱신
        currentValue = newValue;

        nowValue.text = "현재 값 : " + currentValue;

        // Sends the raw field text, so an input of 42 becomes "L42\n".
        string n1 = string.Format("L{0}\n", inputField.text);
        SerialManager.Instance.SerialSendCommand(n1);
    }

    void LoadData()
    {
        if (!File.Exists(path))
        {
            OldValue.text = "이전 값 : (없음)";
            nowValue.text = "현재 값 : (없음)";
            currentValue = "";
            return;
        }

        string read = File.ReadAllText(path);
        // Replace removes every occurrence of the prefix, not only the leading one.
        currentValue = read.Replace("lastValue=", "");

        OldValue.text = "이전 값 : " + currentValue;
        nowValue.text = "현재 값 : " + currentValue;
    }

}
