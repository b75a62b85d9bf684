// Opens a TM1Web application for Application.aspx in a headless browser (phantomjs): args[1]
// holds the JSON of the request (RedirectUri, url-encoded; CamPassport; CamUriDomain; Cookies).
// It opens RedirectUri with the CAM passport and cookies, writes the page's cookies and content
// between the markers that Application.aspx reads into a file beside this script, and prints
// "file:<name>#".
var system = require('system');
var fs = require('fs');
var data = JSON.parse(system.args[1]);
phantom.addCookie({ name: 'cam_passport', value: data.CamPassport || '', domain: data.CamUriDomain, path: '/' });
(data.Cookies || '').split(';').forEach(function (pair) {
    var eq = pair.indexOf('=');
    if (eq > 0)
        phantom.addCookie({ name: pair.substring(0, eq), value: pair.substring(eq + 1), domain: data.CamUriDomain, path: '/' });
});
var page = require('webpage').create();
page.open(decodeURIComponent(data.RedirectUri.replace(/\+/g, ' ')), function (status) {
    var cookies = page.cookies.map(function (cookie) { return 'name: ' + cookie.name + ', value: ' + cookie.value; });
    var file = 'application-' + new Date().getTime() + '-' + Math.floor(Math.random() * 1000000) + '.out';
    fs.write(file, '##cookies-start##\n' + cookies.join('\n') + '\n##cookies-end##\n##content-start##' + page.content + '##content-end##', 'w');
    console.log('file:' + file + '#');
    phantom.exit(status === 'success' ? 0 : 1);
});
