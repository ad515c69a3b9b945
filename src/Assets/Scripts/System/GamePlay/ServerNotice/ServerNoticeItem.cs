using System;
using UnityEngine;

/// <summary>
/// 공지사항 아이템 데이터 (DB API에서 로드)
/// </summary>
public class ServerNoticeItem : MonoBehaviour
{
    public int Id { get; set; }
    public string Type { get; set; }        // 공지, 이벤트, 긴급
    public string Title { get; set; }
    public string Content { get; set; }
    public string StartDate { get; set; }
    public string EndDate { get; set; }
    public string SkipOption { get; set; }  // none, day, always
    public int Priority { get; set; }
    public string ImageUrl { get; set; }    // 이미지 URL
    public Texture2D LoadedTexture { get; set; }  // 로드된 이미지

    // 런타임에서만 사용
    public bool IsSkipChecked { get; set; }

    public void SetData(NoticeItem notice)
    {
        Id = notice.id;
        Type = notice.type ?? "";
        Title = notice.title ?? "";
        Content = StripHtmlTags(notice.content);
        StartDate = notice.startDate ?? "";
        EndDate = notice.endDate ?? "";
        SkipOption = notice.skipOption ?? "none";
        Priority = notice.priority;
        ImageUrl = notice.imageUrl ?? "";

        IsSkipChecked = false;

        Debug.Log($"[ServerNoticeItem] SetData: {Title}, SkipOption: {SkipOption}");
    }

    /// <summary>
    /// HTML 태그 제거
    /// </summary>
    private string StripHtmlTags(string html)
    {
        if (string.IsNullOrEmpty(html)) return "";

        // <br>, <br/> -> 줄바꿈
        html = System.Text.RegularExpressions.Regex.Replace(html, @"<br\s*/?>", "\n");

        // <p> -> 줄바꿈 (닫는 태그)
        html = System.Text.RegularExpressions.Regex.Replace(html, @"</p>", "\n");

        // 나머지 HTML 태그 제거
        html = System.Text.RegularExpressions.Regex.Replace(html, @"<[^>]+>", "");

        // HTML 엔티티 디코딩 (&nbsp; 등)
        html = System.Net.WebUtility.HtmlDecode(html);

        // 연속 줄바꿈 정리
        html = System.Text.RegularExpressions.Regex.Replace(html, @"\n{3,}", "\n\n");

        return html.Trim();
    }
}
