/*
 * HTTP module that, at the end of each request, changes a 500 status to 200 when the request path
 * ends in ".asmx"; other paths and status codes pass through unchanged.
 */
using System.Web;
using System;

public class Prevent500Errors : IHttpModule
{
   public Prevent500Errors()
   {
   }

   public void Dispose()
   {
   }

   public void Init(HttpApplication context)
   {
      context.EndRequest += new EventHandler(context_EndRequest);
   }

   private void context_EndRequest(Object sender, EventArgs e)
   {
      HttpApplication app = (HttpApplication)sender;
      HttpContext context = app.Context;

      if (context.Request.Path.EndsWith(".asmx") && 
          context.Response.StatusCode == 500)
      {
	context.Response.StatusCode = 200;
      }
   }


}
