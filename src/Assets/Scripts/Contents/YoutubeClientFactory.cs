using System;
using System.Net;
using System.Net.Http;
using UnityEngine;
using YoutubeExplode;

/// <summary>
/// 콘텐츠 상세 화면의 YouTube 미리보기용 YoutubeClient 생성.
/// GetAuto(): 시스템 프록시 설정과 응답 압축 해제를 자동으로 따르는 HttpClient 하나를 만들어 공유한다.
/// </summary>
public static class YoutubeClientFactory
{
    private static readonly object _lock = new object();
    private static YoutubeClient _client;

    public static YoutubeClient GetAuto()
    {
        lock (_lock)
        {
            if (_client == null)
            {
                var handler = new HttpClientHandler
                {
                    UseProxy = true,
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                };
                var http = new HttpClient(handler)
                {
                    Timeout = TimeSpan.FromSeconds(30)
                };
                _client = new YoutubeClient(http);
                Debug.Log("[YoutubeClientFactory] YoutubeClient created (system proxy, auto decompression)");
            }
            return _client;
        }
    }
}
