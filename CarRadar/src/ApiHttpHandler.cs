/*
 * Adds two headers to every outgoing HTTP request and then hands the request on unchanged: X-HOST
 * carries App.DeviceId and X-AUTH a new value from GetKey.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace CarRadar
{
	public class ApiHttpHandler : HttpClientHandler
	{
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			//Set Host
			request.Headers.TryAddWithoutValidation("X-HOST", App.DeviceId);

			//Set Key
			request.Headers.TryAddWithoutValidation("X-AUTH", GetKey());

			return base.SendAsync(request, cancellationToken);
		}

		private string GetKey()
		{
			var guid = Guid.NewGuid();
			var bytes = guid.ToByteArray();
			// Makes every byte odd. An even byte drops by one, so 4 becomes 3 and 0 wraps to 255,
			// while odd bytes stay as they are.
			for (int i = 0; i < bytes.Length; i++)
				if (bytes[i] % 2 == 0)
					bytes[i] = (byte)(bytes[i] - 1);

			return new Guid(bytes).ToString();
		}
	}
}
