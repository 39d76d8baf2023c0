// Stand-in for the video tutorial renderer's page script. The browser capture adds it to every document
// and neither passes it anything nor reads anything back (the tutorial is narrated and encoded in the app),
// so it leaves the page untouched.
(() => { })();
