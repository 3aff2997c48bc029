/*
 * Provides an HttpClient whose relative request paths resolve against a base address fixed at
 * construction.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DalreMex.Helpers
{
    public class GalronexApiHttpClient : HttpClient
    {
        public GalronexApiHttpClient()
        {
            this.BaseAddress = new Uri("http://modelservice.example/");
        }
    }
}
